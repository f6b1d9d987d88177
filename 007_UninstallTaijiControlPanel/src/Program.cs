/*
 * Uninstalls a Control Panel item in a fixed order: it runs BriveriaService.exe with -r if
 * present, kills BRIVERIACloselid processes, removes the item's GUID from the Control Panel
 * namespace and from HKCR\CLSID, drops its Run autostart value, and deletes a Start Menu shortcut.
 * All steps share one try block, so the first exception skips every later step. errMsg collects
 * progress text as steps finish, and it is written to a log file only when an exception occurred.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;

namespace UninstallTaijiControlPanel
{
    class Program
    {
        /// <summary>
        /// The same GUID names the subkey deleted under the Control Panel namespace and under
        /// HKCR\CLSID.
        /// </summary>
        private static string _myGuid = "{5C3F5365-E512-4209-BE1A-EB5A8B607AC5}";//define the CLSID and GUID of CPL module
        private static string _cplPath = Environment.CurrentDirectory + @"\DefaultSettingClosedLidDialog.exe";
        static void Main(string[] args)
        {
            string errMsg = null;
            bool hasError = false;
            try
            {
                //run BriveriaService.exe with -r
                string serviceExePath = Environment.CurrentDirectory + @"\BriveriaService.exe";
                // Paths come from Environment.CurrentDirectory, so they depend on the working
                // directory the program is started from.
                if (File.Exists(serviceExePath))
                {
                    // Process.Start does not wait, so the service may still be running with -r
                    // while the next steps run.
                    Process.Start(serviceExePath, "-r");
                }


                Process[] processes = Process.GetProcessesByName("BRIVERIACloselid");
                foreach (Process p in processes)
                {
                    // A Kill that throws, for example on access denied, jumps to the catch and
                    // leaves the registry and shortcut untouched.
                    p.Kill();
                }
                errMsg += "BRIVERIACloselid kill finish!";

                //remove control panel icon

                using (RegistryKey cpl = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MICROSOFT\WINDOWS\" +
                   @"CURRENTVERSION\Explorer\CONTROLPANEL\NameSpace", true))
                {
                    // Opened read-only just to test that the subkey exists, then closed before the
                    // delete.
                    using (RegistryKey key = cpl.OpenSubKey(_myGuid))
                    {
                        if (key != null)
                        {
                            key.Close();
                            if (cpl == null)
                            {
                                errMsg += "setp2  doesn't exist";
                            }
                            else
                            {
                                // DeleteSubKey throws if this subkey has children, unlike the
                                // DeleteSubKeyTree used for the CLSID entry.
                                cpl.DeleteSubKey(_myGuid);
                                errMsg += "setp2 finish";
                            }
                        }
                    }
                }
                using (RegistryKey root = Registry.ClassesRoot.OpenSubKey("CLSID", true))
                {
                    
                        using (RegistryKey cpl = root.OpenSubKey(_myGuid))
                        {
                            if (cpl != null)
                            {
                                cpl.Close();
                                if (root == null)
                                {
                                    errMsg += "step3~5  doesn't exist";
                                }
                                else
                                {
                                    root.DeleteSubKeyTree(_myGuid);
                                    errMsg += "step3~5 finish";
                                }
                            }
                        }
                    
                }
                using (RegistryKey run = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    // Passing false makes a missing value a no-op instead of an exception.
                    run.DeleteValue("BRIVERIACloselid.exe", false);
                    errMsg += "delete BRIVERIACloselid.exe auto run finish";
                }
                // This is the per-user roaming Start Menu, not the all-users one.
                string lnkFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\Windows\Start Menu\Programs" + @"\Taiji Setting.lnk";
                if (File.Exists(lnkFile))
                {
                    File.Delete(lnkFile);
                }

            }            
            catch (Exception ex)
            {
                hasError = true;
                // Appended after the progress text, so the log shows how far the steps got before
                // failing.
                errMsg += ex.Message;
            }
            finally
            {
                if (hasError)
                { 
                    //write log file
                    StreamWriter sw = new StreamWriter(Environment.CurrentDirectory +
                       @"\UninstallTaijiControlPanelErrorLog.txt");
                    sw.WriteLine(errMsg);
                    sw.Flush();
                    sw.Close();
                    sw = null;

                }
            }
            
        }
    }
}
