/*
 * Runs the installer and uninstaller executables under Mono, each test in its own temporary
 * folder, and then reads back the registry keys, the task definition and the service's argument
 * log they leave there. InstallFolder builds that folder. Programs.Run starts each program with
 * the folder as its working directory and with its registry and tasks inside it, so no test sees
 * another's state. ReadRegistry and WaitForText read the results. The uninstall test installs
 * first, because its checks only mean something once the keys exist.
 */
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class InstallTests
    {
        /// <summary>
        /// One CLSID names both the Control Panel namespace key and the class key checked below.
        /// </summary>
        const string Guid = "{5C3F5365-E512-4209-BE1A-EB5A8B607AC5}";
        const string NameSpaceKey = @"SOFTWARE\MICROSOFT\WINDOWS\CURRENTVERSION\Explorer\CONTROLPANEL\NameSpace\" + Guid;
        const string ClassKey = @"CLSID\" + Guid;
        const string RunKey = @"SOFTWARE\MICROSOFT\WINDOWS\CURRENTVERSION\Run";

        /// <summary>
        /// A folder laid out as the programs' folder: the task template, the sender, and a
        /// service that records its arguments in service.txt.
        /// </summary>
        static string InstallFolder()
        {
            // NewFolder gives a fresh GUID-named folder each call.
            string folder = Programs.NewFolder();
            // The second test deletes this copy to run the installer without it.
            File.Copy(Path.Combine(Programs.Folder, "Briveria TaichiToast.xml"), Path.Combine(folder, "Briveria TaichiToast.xml"));
            File.WriteAllText(Path.Combine(folder, "BriveriaSender.exe"), "");
            string service = Path.Combine(folder, "BriveriaService.exe");
            // service.txt is a relative path, so it resolves against the working directory the
            // service is started with, which the tests expect to be this folder.
            File.WriteAllText(service, "#!/bin/sh\necho \"$@\" >> service.txt\n");
            // Without the execute bit the script could not be started as a program.
            System.Diagnostics.Process.Start("chmod", "+x \"" + service + "\"").WaitForExit();
            return folder;
        }

        [Fact]
        public void Install_registers_the_applet_the_task_the_autoruns_and_the_service()
        {
            string folder = InstallFolder();

            Programs.Run("Control_Panel_Applets_Exe.exe", folder);

            // An empty value name reads the key's default value.
            Assert.Equal("BRIVERIA Close Lid Status", Programs.ReadRegistry(folder, RegistryHive.LocalMachine, NameSpaceKey, "").Item1);
            Assert.Equal("BRIVERIA Close Lid Status", Programs.ReadRegistry(folder, RegistryHive.ClassesRoot, ClassKey, "LocalizedString").Item1);
            var command = Programs.ReadRegistry(folder, RegistryHive.ClassesRoot, ClassKey + @"\Shell\Open\Command", "");
            Assert.Equal(folder + @"\DefaultSettingClosedLidDialog.exe", command.Item1);
            Assert.Equal(RegistryValueKind.ExpandString, command.Item2);
            XNamespace task = "http://schemas.microsoft.com/windows/2004/02/mit/task";
            var definition = XDocument.Load(Path.Combine(folder, "tasks", "Briveria TaichiToast.xml"));
            Assert.Equal(folder + @"\BRIVERIACloselid.exe", (string)definition.Root.Element(task + "Actions").Element(task + "Exec").Element(task + "Command"));
            // Each run value is the sender's path in quotes, followed by the unquoted path of the
            // program it launches.
            Assert.Equal("\"" + folder + "\\BriveriaSender.exe\" " + folder + @"\LaunchDisplaySwitch.exe", Programs.ReadRegistry(folder, RegistryHive.LocalMachine, RunKey, "ValteLio").Item1);
            Assert.Equal("\"" + folder + "\\BriveriaSender.exe\" " + folder + @"\BRIVERIACloselid.exe", Programs.ReadRegistry(folder, RegistryHive.LocalMachine, RunKey, "TaichiToast").Item1);
            // The service is started without being waited for, so WaitForText polls for up to
            // about five seconds (50 × 100 ms) until "-i" appears.
            Assert.Contains("-i", Programs.WaitForText(Path.Combine(folder, "service.txt"), "-i"));
            Assert.False(File.Exists(Path.Combine(folder, "Control_Panel_Applets_ExeErrorLog.txt")));
        }

        [Fact]
        public void Install_without_the_task_template_logs_it()
        {
            string folder = InstallFolder();
            File.Delete(Path.Combine(folder, "Briveria TaichiToast.xml"));

            Programs.Run("Control_Panel_Applets_Exe.exe", folder);

            // The installer is expected to write this message to an error log named after itself
            // in the working folder.
            Assert.Contains("Briveria TaichiToast.xml not exist!!", File.ReadAllText(Path.Combine(folder, "Control_Panel_Applets_ExeErrorLog.txt")));
        }

        [Fact]
        public void Uninstall_after_install_removes_the_applet_and_stops_the_service()
        {
            string folder = InstallFolder();
            Programs.Run("Control_Panel_Applets_Exe.exe", folder);

            Programs.Run("UninstallTaijiControlPanel.exe", folder);

            // ReadRegistry returns null for an absent key or value, so null here means the
            // uninstaller removed it.
            Assert.Null(Programs.ReadRegistry(folder, RegistryHive.LocalMachine, NameSpaceKey, ""));
            Assert.Null(Programs.ReadRegistry(folder, RegistryHive.ClassesRoot, ClassKey, ""));
            Assert.Null(Programs.ReadRegistry(folder, RegistryHive.ClassesRoot, ClassKey + @"\Shell\Open\Command", ""));
            // service.txt still holds the install's "-i" line, so the check is Contains "-r" and
            // not equality.
            Assert.Contains("-r", Programs.WaitForText(Path.Combine(folder, "service.txt"), "-r"));
            Assert.False(File.Exists(Path.Combine(folder, "UninstallTaijiControlPanelErrorLog.txt")));
        }
    }
}
