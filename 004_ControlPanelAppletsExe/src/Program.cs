/*
 * Registers a Control Panel entry under a fixed CLSID, then sets up startup behaviour and launches
 * helper programs, with every path built from the current working directory. Main writes the
 * Control Panel namespace and CLSID registry keys first. It then calls SetAutoRun to register a
 * scheduled task from an XML template and SetAutoRun2 to add Run-key entries and start a service
 * executable. Both helpers append to a shared message string through a ref parameter and return a
 * bool. Any failure or exception sets a flag, and the finally block then writes the collected
 * messages to a log file.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.IO;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

namespace Control_Panel_Applets_Exe
{
    class Program
    {
        static string _myGuid = "{5C3F5365-E512-4209-BE1A-EB5A8B607AC5}";
        /// <summary>
        /// This is built from the working directory when the type initializes, not from the
        /// executable's location. Launching from another directory therefore points the icon and
        /// open command at that directory.
        /// </summary>
        static string _cplPath = Environment.CurrentDirectory + "\\" + "DefaultSettingClosedLidDialog.exe";
        static void Main(string[] args)
        {
            // Collects step markers and error text without separators. It is written out only when
            // writeErrorLog is set, so a fully successful run leaves no log.
            string tempMsg = null;
            bool writeErrorLog = false;

            try
            {
                // The folder under Program Files (x86) is deleted only when this run's directory
                // path does not contain that folder name, so a run from there keeps its own files.
                // Deletion errors are swallowed so setup continues.
                if ((!System.Environment.CurrentDirectory.Contains("Program Files (x86)")) && (System.IO.Directory.Exists("C:\\Program Files (x86)\\BRIVERIA\\BRIVERIA Close lid")))
                {
                    try
                    {
                        System.IO.Directory.Delete("C:\\Program Files (x86)\\BRIVERIA\\BRIVERIA Close lid", true);
                    }
                    catch
                    {
                    }
                }
                string keyPath;

                //建立cpl設定值
                keyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\MICROSOFT\WINDOWS\CURRENTVERSION\Explorer\CONTROLPANEL\NameSpace\" + _myGuid;
                // Registry.SetValue creates a missing key, and an empty value name sets the key's
                // default value, used here as the display name. Writing to HKLM and HKCR needs
                // administrator rights. Without them, the exception jumps to the catch below and
                // skips every later step.
                Microsoft.Win32.Registry.SetValue(keyPath, "", "BRIVERIA Close Lid Status");
                Microsoft.Win32.Registry.SetValue(keyPath, "PrivacyMode", 0);
                Microsoft.Win32.Registry.SetValue(keyPath, "SetRotatePath", Environment.CurrentDirectory + "\\" + "SetRotate.exe");

                tempMsg += "setp2 finish";

                //建立cpl設定值 #2
                keyPath = @"HKEY_CLASSES_ROOT\CLSID\" + _myGuid;
                Microsoft.Win32.Registry.SetValue(keyPath, "", "BRIVERIA Close Lid Status");
                Microsoft.Win32.Registry.SetValue(keyPath, "LocalizedString", "BRIVERIA Close Lid Status");
                Microsoft.Win32.Registry.SetValue(keyPath, "InfoTip", _cplPath);
                Microsoft.Win32.Registry.SetValue(keyPath, "System.ApplicationName", "MyCorporation.MySettings");
                Microsoft.Win32.Registry.SetValue(keyPath, "System.ControlPanel.Category", 1);
                Microsoft.Win32.Registry.SetValue(keyPath, "System.Software.TasksFileUrl", @"");
                tempMsg += "setp3 finish";

                //圖示位置
                keyPath = @"HKEY_CLASSES_ROOT\CLSID\" + _myGuid + "\\DefaultIcon";
                Microsoft.Win32.Registry.SetValue(keyPath, "", _cplPath);
                tempMsg += "setp4 finish";

                keyPath = @"HKEY_CLASSES_ROOT\CLSID\" + _myGuid + "\\Shell\\Open\\Command";
                // ExpandString lets environment variables in the stored path be expanded when the
                // command is read.
                Microsoft.Win32.Registry.SetValue(keyPath, "", _cplPath, Microsoft.Win32.RegistryValueKind.ExpandString);
                tempMsg += "setp5 finish";

                string errorStr = null;

                // A failed task registration does not stop setup. Its text is appended and the
                // Run-key step still runs.
                bool isSuccess = SetAutoRun("BRIVERIACloselid.exe", Environment.CurrentDirectory + "\\" + "BRIVERIACloselid.exe", "Briveria TaichiToast.xml", "TaijiToastPath", "Briveria TaichiToast", ref errorStr);

                if (!isSuccess)
                {
                    writeErrorLog = true;
                    tempMsg += errorStr;
                }
                else
                {
                    tempMsg += "BRIVERIACloselid SetAutoRun finish";
                }
                isSuccess = SetAutoRun2(ref errorStr);
                if (!isSuccess)
                {
                    writeErrorLog = true;
                    tempMsg += errorStr;
                }
                else
                {
                    tempMsg += "ValteLio SetAutoRun finish";
                }

                // Each helper is launched only if present. A missing file is skipped without a log
                // entry.
                if (System.IO.File.Exists(Environment.CurrentDirectory + "\\" + "BRIVERIACloselid.exe"))
                {
                    Process.Start(Environment.CurrentDirectory + "\\" + "BRIVERIACloselid.exe");
                }
                if (System.IO.File.Exists(Environment.CurrentDirectory + "\\" + "ChangePowerOption.exe"))
                {
                    Process.Start(Environment.CurrentDirectory + "\\" + "ChangePowerOption.exe");
                }
            }
            catch (Exception ex)
            {
                writeErrorLog = true;
                tempMsg += ex.Message;
            }
            finally
            {
                if (writeErrorLog)
                {
                    // This StreamWriter constructor overwrites any existing log, so only the
                    // latest failing run's messages remain.
                    System.IO.StreamWriter outfile = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\" + "Control_Panel_Applets_ExeErrorLog.txt");
                    outfile.WriteLine(tempMsg);
                    outfile.Flush();
                    outfile.Close();
                    outfile = null;
                }
            }

        }
        /// <summary>
        /// Adds two HKLM Run entries and starts the service executable with "-i". If either
        /// executable is missing, it returns false without appending to errorMessage.
        /// </summary>
        public static bool SetAutoRun2(ref string errorMessage)
        {
            string sender = Environment.CurrentDirectory + "\\BriveriaSender.exe";
            string service = Environment.CurrentDirectory + "\\BriveriaService.exe";

            if (File.Exists(sender) && File.Exists(service))
            {
                try
                {
                    string keyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\MICROSOFT\WINDOWS\CURRENTVERSION\Run";

                    // Each value is the quoted sender path followed by the target path as its
                    // argument, e.g. "C:\App\BriveriaSender.exe" C:\App\LaunchDisplaySwitch.exe.
                    string keyStr = "\"" + sender + "\" " + Environment.CurrentDirectory + @"\LaunchDisplaySwitch.exe";
                    Microsoft.Win32.Registry.SetValue(keyName, "ValteLio", keyStr);
                    keyStr = "\"" + sender + "\" " + Environment.CurrentDirectory + @"\BRIVERIACloselid.exe";
                    Microsoft.Win32.Registry.SetValue(keyName, "TaichiToast", keyStr);
                    // Process.Start does not wait, so true means the service process was started,
                    // not that it finished.
                    Process.Start(service, "-i");
                    return true;
                }
                catch (Exception ex)
                {
                    errorMessage += "SetAutoRun2 get error : " + ex.Message;
                }
            }
            return false;
        }
        /// <summary>
        /// 設定自動啟動
        /// </summary>
        public static bool SetAutoRun(string keyName, string filePath, string taskXMLPath, string placeholder, string taskName, ref string errorMessage)
        {
            bool isSuccess = false;
            if (System.IO.File.Exists(Environment.CurrentDirectory + "\\" + taskXMLPath))
            {
                try
                {
                    System.IO.StreamReader sr = new System.IO.StreamReader(Environment.CurrentDirectory + "\\" + taskXMLPath);
                    string xml = sr.ReadToEnd();
                    sr.Close();
                    // Every occurrence of the placeholder in the template is replaced with the
                    // executable path, so the template must contain it exactly as passed.
                    xml = xml.Replace(placeholder, filePath);

                    using (TaskService ts = new TaskService())
                    {
                        TaskFolder tf = ts.RootFolder;
                        // CreateOrUpdate replaces an existing task of the same name, so rerunning
                        // setup updates the task instead of failing. InteractiveToken with a null
                        // user and password runs the task in the logged-on user's session.
                        tf.RegisterTask(taskName, xml, TaskCreation.CreateOrUpdate, null, null, TaskLogonType.InteractiveToken, null);
                    }
                    isSuccess = true;
                }
                catch (Exception ex)
                {
                    errorMessage += "RegisterTask get error : " + ex.Message;
                }
            }
            else
            {
                errorMessage += taskXMLPath + " not exist!!";
            }
            return isSuccess;
        }
    }
}
