/*
 * Checks the pen and touch settings under HKLM\SOFTWARE\Microsoft\Wisp\Pen\Digimon, which should
 * tie this machine's touch and pen HID devices to one display path, and rewrites them when the
 * instance runs as administrator. Start drives the flow in a fixed order: it reads the product
 * name, GetKeys builds the two registry value names from HID devices under Enum\HID, GetValues
 * builds the expected display path, and CheckTouchRegKey compares the two in both the 64-bit and
 * 32-bit registry views. If either view fails, an administrator instance writes the values through
 * SetTouchDefaultReg, and MessageCallBackEvent receives a message and title chosen from the UI
 * language. The value names and the display path are static fields, so every instance shares them,
 * and GetKeys never searches again for a name it has already found.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using TaichiStatusManager;

namespace TaijiToast
{
    public class TouchPenCheckManager
    {
        #region API
        /// <summary>
        /// Returns the user's UI language ID, which Start formats as hex to choose the message
        /// language.
        /// </summary>
        [DllImport("kernel32.dll ", EntryPoint = "GetUserDefaultUILanguage")]
        public static extern int GetUserDefaultUILanguage();
        #endregion

        #region public method
        /// <summary>
        /// Receives the message text first and the window title second; Start raises it only after
        /// a check has failed.
        /// </summary>
        public delegate void MessageCallBackHandler(string message, string title);
        #endregion

        #region event
        /// <summary>
        /// Raised at most once per Start call, and only when a registry view fails the check. With
        /// no subscriber nothing is shown, although an administrator instance still writes the
        /// registry.
        /// </summary>
        public event MessageCallBackHandler MessageCallBackEvent;

        #endregion

        #region static field
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE and opened in both registry views. Both value names
        /// written below this key hold the same display path.
        /// </summary>
        private static string touchRegistryPath = "SOFTWARE\\Microsoft\\Wisp\\Pen\\Digimon";
        // the default hand/pen id and value
        private static string _default21TouchHandSubKey = "7&594165a&0&0002";
        private static string _default31TouchHandSubKey = "7&9d96eae&0&0002";
        /// <summary>
        /// Full value name for the touch device, in the form
        /// "20-\\?\HID#&lt;device&gt;#&lt;instance&gt;#{…}". It stays null when no device is found
        /// or the model is unknown, and CheckTouchRegKey then passes the check.
        /// </summary>
        private static string touchHandKey_ = null;
        private static string _default21TouchPenSubKey = "7&594165a&0&0001";
        private static string _default31TouchPenSubKey = "7&9d96eae&0&0001";
        /// <summary>
        /// Same format as touchHandKey_, built from a COL02 device instead of a COL03 device.
        /// </summary>
        private static string touchPenICKey_ = null;
        /// <summary>
        /// Display path that both value names must hold. GetValues rebuilds it on every Start,
        /// unlike the key names.
        /// </summary>
        private static string APanelDisplayRegistryValue = null;
        #endregion

        /// <summary>
        /// Decides whether a failed check writes the registry or only asks the user to switch to an
        /// administrator account.
        /// </summary>
        bool _isAdmin;

        /// <summary>
        /// Used only until Start replaces it. Whether it contains "21" or "31" selects the default
        /// subkeys and the fallback display ID.
        /// </summary>
        string _machineName = "taichi21";
        public TouchPenCheckManager(bool isAdmin) 
        {
            _isAdmin = isAdmin;
        }

        public void Start()
        {
            // Exceptions from any step are caught here and shown in a message box, so the caller
            // never sees them.
            try
            {
                // Must run before GetKeys and GetValues, because both branch on _machineName.
                _machineName = GetMachineName();
                GetKeys();
                // Must run before CheckTouchRegKey and SetTouchDefaultReg, because both read
                // APanelDisplayRegistryValue.
                GetValues();
                RegistryKey rkLocalMachine64 = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                RegistryKey rkLocalMachine32 = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);

                // The check short-circuits, so the 32-bit view is read only when the 64-bit view
                // passes. A failure in either view triggers the repair.
                if (!CheckTouchRegKey(rkLocalMachine64) || !CheckTouchRegKey(rkLocalMachine32))
                {
                    // Formats the ID as eight hex digits and keeps the last four. For example
                    // 0x0804 becomes "00000804" and then "0804", which is the form the switch
                    // cases below use.
                    string languageId = GetUserDefaultUILanguage().ToString("x8").Substring(4,4);

                    if (_isAdmin)
                    {
                        // Both views are written even if only one of them failed. The message then
                        // asks for a reboot rather than saying the fix is already active.
                        SetTouchDefaultReg(rkLocalMachine64);
                        SetTouchDefaultReg(rkLocalMachine32);

                        if (MessageCallBackEvent != null)
                        {
                            MessageCallBackEvent(GetRebootContent(languageId), GetErrorTitle(languageId));
                        }
                    }
                    else
                    {
                        if (MessageCallBackEvent != null)
                        {
                            MessageCallBackEvent(GetSwitchToAdministratorContent(languageId), GetErrorTitle(languageId));
                        }
                    }
                }
                rkLocalMachine64.Close();
                rkLocalMachine32.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("bbb:" + ex.Message);
            }
        }
        /// <summary>
        /// Maps the four-digit language ID to a localized title. Several IDs share a language, and
        /// any ID not listed, including "0400", gets the English text.
        /// </summary>
        private string GetErrorTitle(string languageId)
        {
            string title = null;
            switch (languageId) // languageID
            {
                case "0400": case "0409": case "0c09": case "1009":
                    title = "System Settings"; break;
                case "0404": case "0c04": case "1404":
                    title = "系統設定"; break;
                case "0804":
                    title = "系统设置"; break;
                case "040c":
                    title = "Paramètres système"; break;
                case "0407":
                    title = "Systemeinstellungen"; break;
                case "0c0a":
                    title = "Configuración del sistema"; break;
                case "0416": case "0816":
                    title = "Definições do sistema"; break;
                case "0412":
                    title = "시스템 설정"; break;
                case "0411":
                    title = "システム設定"; break;
                case "0410":
                    title = "Impostazioni di sistema"; break;
                case "0419":
                    title = "Настройки системы"; break;
                case "0401": case "2001": case "0c01":
                    title = "إعدادات النظام"; break;
                default:
                    title = "System Settings"; break;
            }
            return title;
        }
        /// <summary>
        /// Message for a non-administrator: the setting is invalid and an administrator account is
        /// needed. It uses the same language grouping and English fallback as GetErrorTitle.
        /// </summary>
        private string GetSwitchToAdministratorContent(string languageId)
        {
            string content = null;
            switch (languageId) // languageID
            {
                case "0400":
                case "0409":
                case "0c09":
                case "1009":
                    content = "System touch setting is invalid. Please switch to administrator account to continue auto-fix process.";
                    break;
                case "0404":
                case "0c04":
                case "1404":
                    content = "系統觸控設定無效。請切換至管理者帳戶來繼續自動設定過程。";
                    break;
                case "0804":
                    content = "系统触摸设置无效。请切换至管理员帐户来继续自动设置过程。";
                    break;
                case "040c":
                    content = "Les paramètres tactiles du système sont invalides. Veuillez utiliser un compte administrateur pour continuer le processus de dépannage du problème.";
                    break;
                case "0407":
                    content = "Systemberührungseinstellung ist ungültig. Zum Fortfahren mit der automatischen Korrektur bitte zum Administratorkonto wechseln.";
                    break;
                case "0c0a":
                    content = "La configuración táctil del sistema no es válida. Cambie a la cuenta del administrador para continuar con el proceso de solución automática.";
                    break;
                case "0416":
                case "0816":
                    content = "As definições táteis do sistema são inválidas. Mude para a conta de administrador para continuar o processo de correção automática.";
                    break;
                case "0412":
                    content = "시스템 터치 설정이 유효하지 않습니다. 관리자 계정으로 전환하여 자동 보정 프로세스를 계속하십시오";
                    break;
                case "0411":
                    content = "システムタッチ設定が無効です。管理者アカウントに切り替え、自動修正作業を続行してください。";
                    break;
                case "0410":
                    content = "Le impostazioni del sistema touch non sono valide. Eseguite l'accesso come amministratore del sistema per completare il processo di correzione automatica.";
                    break;
                case "0419":
                    content = "Недопустимые системные настройки. Переключитесь на учетную запись администратора, для автоматического исправления.";
                    break;
                case "0401":
                case "2001":
                case "0c01":
                    content = "إعداد اللمس بالجهاز غير صالح. يرجى التبديل إلى حساب المدير لمواصلة عملية الإصلاح التلقائي.";
                    break;
                default:
                    content = "System touch setting is invalid. Please switch to administrator account to continue auto-fix process.";
                    break;
            }
            return content;
        }
        /// <summary>
        /// Message shown after the registry was rewritten, asking for a reboot. It uses the same
        /// language grouping and English fallback as GetErrorTitle.
        /// </summary>
        private string GetRebootContent(string languageId)
        {
            string content = null;
            switch (languageId) // languageID
            {
                case "0400":
                case "0409":
                case "0c09":
                case "1009":
                    content = "System touch setting is invalid. Please reboot system to auto-fix the setting.";
                    break;
                case "0404":
                case "0c04":
                case "1404":
                    content = "系統觸控設定無效。請重新開機以進行自動設定。";
                    break;
                case "0804":
                    content = "系统触摸设置无效。请重新启动系统以进行自动设置。";
                    break;
                case "040c":
                    content = "Les paramètres tactiles du système sont invalides. Veuillez redémarrer le système pour continuer le processus de dépannage du problème.";
                    break;
                case "0407":
                    content = "Systemberührungseinstellung ist ungültig. Zur automatischen Korrektur der Einstellung bitte System neu starten.";
                    break;
                case "0c0a":
                    content = "La configuración táctil del sistema no es válida. Reinicie el sistema para arreglar automáticamente la configuración.";
                    break;
                case "0416":
                case "0816":
                    content = "As definições táteis do sistema são inválidas. Reinicie o sistema para corrigir as definições.";
                    break;
                case "0412":
                    content = "시스템 터치 설정이 유효하지 않습니다. 자동 보정 설정으로 시스템을 다시 시작하십시오.";
                    break;
                case "0411":
                    content = "システムタッチ設定が無効です。システムを再起動し、設定を自動修正してください。";
                    break;
                case "0410":
                    content = "Le impostazioni del sistema touch non sono valide. Riavviate il sistema per correggere automaticamente le impostazioni.";
                    break;
                case "0419":
                    content = "Недопустимые системные настройки. Пожалуйста, перезагрузите систему для автоматического исправления.";
                    break;
                case "0401":
                case "2001":
                case "0c01":
                    content = "إعداد اللمس بالجهاز غير صالح. يرجى إعادة تشغيل الجهاز لإصلاح الإعداد تلقائيًا.";
                    break;
                default:
                    content = "System touch setting is invalid. Please reboot system to auto-fix the setting.";
                    break;
            }
            return content;
        }

        /// <summary>
        /// Reads SystemProductName from HKLM\SYSTEM\HardwareConfig\Current. It returns null when
        /// that key can't be opened, and "taichi21" when the value is missing, empty or unreadable.
        /// </summary>
        public static string GetMachineName()
        {
            string value = null;
            try
            {
                // find the object value
                string productKey = @"SYSTEM\HardwareConfig\Current";
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey productOpenKey = localMachine.OpenSubKey(productKey);
                if (productOpenKey == null)
                {
                    return null;
                }

                try
                {
                    // A missing value makes ToString throw. The empty catch leaves value null, so
                    // the "taichi21" default below applies.
                    value = productOpenKey.GetValue("SystemProductName").ToString();
                }
                catch
                {
                }
                productOpenKey.Close();
            }
            catch
            { }
            if (string.IsNullOrEmpty(value))
                value = "taichi21";
            return value;
        }

        /// <summary>
        /// Returns true when the key opened from the given view holds both value names, each equal
        /// to APanelDisplayRegistryValue.
        /// </summary>
        public bool CheckTouchRegKey(RegistryKey localMachine)
        {
            // If either device name was not found, the method reports the setting as valid, so
            // Start neither writes nor notifies.
            if (string.IsNullOrEmpty(touchHandKey_) || string.IsNullOrEmpty(touchPenICKey_))
                return true;

            RegistryKey key = null;
            string registryPath = touchRegistryPath;
            try
            {
                key = localMachine.OpenSubKey(registryPath);
            }
            catch
            { }
            // A missing Digimon key counts as invalid, so SetTouchDefaultReg will create it.
            if (key == null)
            {
                return false;
            }
            // An absent value reads as "", which never equals the display path. This makes a
            // missing entry fail the check.
            string valueHand = key.GetValue(touchHandKey_, "").ToString();
            string valuePen = key.GetValue(touchPenICKey_, "").ToString();
            key.Close();

            // The comparison is ordinal and case-sensitive, so a stored path that differs only in
            // letter case still fails.
            if (valueHand == APanelDisplayRegistryValue && valuePen == APanelDisplayRegistryValue)
                return true;
            return false;
        }

        /// <summary>
        /// Writes the display path under every instance name of the first matching COL03 device and
        /// the first matching COL02 device. This covers all instances, not only the ones GetKeys
        /// picked.
        /// </summary>
        public void SetTouchDefaultReg(RegistryKey localMachine)
        {
            string registryPath = touchRegistryPath;

            // The key is opened writable. If it doesn't exist, CreateSubKey makes it, which needs
            // the administrator rights Start checks for.
            RegistryKey key = localMachine.OpenSubKey(registryPath, true);
            if (key == null)
            {
                key = localMachine.CreateSubKey(registryPath);
            }
            if (key != null)
            {
                var touchkeys = GetTouchPossibleKeys();
                foreach (var valueName in touchkeys)
                {
                    key.SetValue(valueName, APanelDisplayRegistryValue);
                }

                var penkeys = GetPenPossibleKeys();
                foreach (var valueName in penkeys)
                {
                    key.SetValue(valueName, APanelDisplayRegistryValue);
                }
                key.Close();
            }
        }

        /// <summary>
        /// Fills touchHandKey_ from the first HID device whose name starts with VID_1B96 and ends
        /// with COL03, and touchPenICKey_ from the first such device ending in COL02. Each name
        /// stays set once found.
        /// </summary>
        public void GetKeys()
        {
            string parentPath = string.Format(@"SYSTEM\CurrentControlSet\Enum\HID");
            RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(parentPath);

            string[] subNames = parentKey.GetSubKeyNames();
            foreach (string s in subNames)
            {
                // The match ignores letter case because the name is upper-cased first; the same
                // test repeats in both GetPossibleKeys methods.
                if (s.ToUpper().StartsWith("VID_1B96"))
                {
                    RegistryKey vidKey = parentKey.OpenSubKey(s);
                    // Devices with no instance subkeys are skipped because no value name can be
                    // built from them.
                    if (vidKey == null || vidKey.SubKeyCount == 0)
                    {
                        vidKey.Close();
                        continue;
                    }
                    // For the touch device the model's default instance is tried first, then the
                    // first instance whose DeviceDesc contains "touch", and then the last name
                    // GetSubKeyNames returned.
                    if (string.IsNullOrEmpty(touchHandKey_) && s.ToUpper().EndsWith("COL03"))
                    {
                        string[] vidSubNames = vidKey.GetSubKeyNames();
                        if (vidSubNames.Length > 0)
                        {
                            // "21" is tested before "31", so a product name containing both is
                            // treated as the 21 model. If it contains neither, the name stays
                            // null.
                            if (_machineName.Contains("21"))
                            {
                                if (vidSubNames.Contains(_default21TouchHandSubKey))
                                {
                                    touchHandKey_ = @"20-" + @"\\?\HID#" + s + @"#" + _default21TouchHandSubKey + @"#{4d1e55b2-f16f-11cf-88cb-001111000030}";
                                }
                                else
                                {
                                    var subKey = GetSubKeyByDeviceDesc(vidKey, "touch");

                                    if (!string.IsNullOrEmpty(subKey))
                                    {
                                        touchHandKey_ = @"20-" + @"\\?\HID#" + s + @"#" + subKey + @"#{4d1e55b2-f16f-11cf-88cb-001111000030}";
                                    }
                                    else
                                    {
                                        // The last resort uses enumeration order only. With
                                        // instances ["A", "B"] and no match, "B" is chosen.
                                        touchHandKey_ = @"20-" + @"\\?\HID#" + s + @"#" + vidSubNames[vidSubNames.Length - 1] + @"#{4d1e55b2-f16f-11cf-88cb-001111000030}";
                                    }
                                }
                            }
                            else if (_machineName.Contains("31"))
                            {
                                if (vidSubNames.Contains(_default31TouchHandSubKey))
                                {
                                    touchHandKey_ = @"20-" + @"\\?\HID#" + s + @"#" + _default31TouchHandSubKey + @"#{4d1e55b2-f16f-11cf-88cb-001111000030}";
                                }
                                else
                                {
                                    var subKey = GetSubKeyByDeviceDesc(vidKey, "touch");

                                    if (!string.IsNullOrEmpty(subKey))
                                    {
                                        touchHandKey_ = @"20-" + @"\\?\HID#" + s + @"#" + subKey + @"#{4d1e55b2-f16f-11cf-88cb-001111000030}";
                                    }
                                    else
                                    {
                                        touchHandKey_ = @"20-" + @"\\?\HID#" + s + @"#" + vidSubNames[vidSubNames.Length - 1] + @"#{4d1e55b2-f16f-11cf-88cb-001111000030}";
                                    }
                                }
                            }
                        }
                    }
                    // The pen name follows the same three steps on a COL02 device, with "pen" as
                    // the DeviceDesc keyword.
                    if (string.IsNullOrEmpty(touchPenICKey_) && s.ToUpper().EndsWith("COL02"))
                    {
                        string[] vidSubNames = vidKey.GetSubKeyNames();
                        if (vidSubNames.Length > 0)
                        {
                            if (_machineName.Contains("21"))
                            {
                                if (vidSubNames.Contains(_default21TouchPenSubKey))
                                {
                                    touchPenICKey_ = @"20-" + @"\\?\HID#" + s + @"#" + _default21TouchPenSubKey + @"#{4d1e55b2-f16f-11cf-88cb-001111000030}";
                                }
                                else
                                {
                                    var subkey = GetSubKeyByDeviceDesc(vidKey, "pen");

                                    if (!string.IsNullOrEmpty(subkey))
                                    {
                                        touchPenICKey_ = @"20-" + @"\\?\HID#" + s + @"#" + subkey + @"#{4d1e55b2-f16f-11cf-88cb-001111000030}";
                                    }
                                    else
                                    {
                                        touchPenICKey_ = @"20-" + @"\\?\HID#" + s + @"#" + vidSubNames[vidSubNames.Length - 1] + @"#{4d1e55b2-f16f-11cf-88cb-001111000030}";
                                    }
                                }
                            }
                            else if (_machineName.Contains("31"))
                            {
                                if (vidSubNames.Contains(_default31TouchPenSubKey))
                                {
                                    touchPenICKey_ = @"20-" + @"\\?\HID#" + s + @"#" + _default31TouchPenSubKey + @"#{4d1e55b2-f16f-11cf-88cb-001111000030}";
                                }
                                else
                                {
                                    var subkey = GetSubKeyByDeviceDesc(vidKey, "pen");

                                    if (!string.IsNullOrEmpty(subkey))
                                    {
                                        touchPenICKey_ = @"20-" + @"\\?\HID#" + s + @"#" + subkey + @"#{4d1e55b2-f16f-11cf-88cb-001111000030}";
                                    }
                                    else
                                    {
                                        touchPenICKey_ = @"20-" + @"\\?\HID#" + s + @"#" + vidSubNames[vidSubNames.Length - 1] + @"#{4d1e55b2-f16f-11cf-88cb-001111000030}";
                                    }
                                }
                            }
                        }
                    }
                    vidKey.Close();
                }
            }
            parentKey.Close();
        }

        /// <summary>
        /// Lists one value name for each instance subkey of the first non-empty VID_1B96 device
        /// whose name ends in COL03. It returns an empty list when there is none, and
        /// SetTouchDefaultReg then writes no touch values.
        /// </summary>
        public List<string> GetTouchPossibleKeys()
        {
            var keys = new List<string>();

            string parentPath = string.Format(@"SYSTEM\CurrentControlSet\Enum\HID");
            RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(parentPath);

            string[] subNames = parentKey.GetSubKeyNames();
            foreach (string s in subNames)
            {
                if (s.ToUpper().StartsWith("VID_1B96"))
                {
                    RegistryKey vidKey = parentKey.OpenSubKey(s);
                    // Empty devices are skipped without ending the search, so a later COL03 device
                    // with instances can still match.
                    if (vidKey == null || vidKey.SubKeyCount == 0)
                    {
                        vidKey.Close();
                        continue;
                    }

                    if (s.ToUpper().EndsWith("COL03"))
                    {
                        var validNames = vidKey.GetSubKeyNames();
                        foreach (var key in validNames)
                        {
                            keys.Add(@"20-" + @"\\?\HID#" + s + @"#" + key + @"#{4d1e55b2-f16f-11cf-88cb-001111000030}");
                        }
                        // Stops after the first COL03 device.
                        vidKey.Close();
                        break;
                    }
                    
                    vidKey.Close();
                }
            }

            parentKey.Close();

            return keys;
        }

        /// <summary>
        /// Pen counterpart of GetTouchPossibleKeys, keyed on COL02. Only the first non-empty
        /// matching device contributes, because the loop breaks after it.
        /// </summary>
        public List<string> GetPenPossibleKeys()
        {
            var keys = new List<string>();

            string parentPath = string.Format(@"SYSTEM\CurrentControlSet\Enum\HID");
            RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(parentPath);

            string[] subNames = parentKey.GetSubKeyNames();
            foreach (string s in subNames)
            {
                if (s.ToUpper().StartsWith("VID_1B96"))
                {
                    RegistryKey vidKey = parentKey.OpenSubKey(s);
                    if (vidKey == null || vidKey.SubKeyCount == 0)
                    {
                        vidKey.Close();
                        continue;
                    }
                    
                    if (s.ToUpper().EndsWith("COL02"))
                    {
                        var validNames = vidKey.GetSubKeyNames();
                        foreach (var key in validNames)
                        {
                            keys.Add(@"20-" + @"\\?\HID#" + s + @"#" + key + @"#{4d1e55b2-f16f-11cf-88cb-001111000030}");
                        }
                        vidKey.Close();
                        break;
                    }
                    
                    vidKey.Close();
                }
            }

            parentKey.Close();

            return keys;
        }

        /// <summary>
        /// Returns the first instance subkey whose DeviceDesc contains keyWord, case-sensitive, or
        /// null. Each opened subkey is closed once read.
        /// </summary>
        private string GetSubKeyByDeviceDesc(RegistryKey parentKey, string keyWord)
        {
            string value = null;
            string[] subNames = parentKey.GetSubKeyNames();
            foreach (var key in subNames)
            {
                var checkkey = parentKey.OpenSubKey(key);
                if (checkkey != null)
                {
                    string deviceDesc = checkkey.GetValue("DeviceDesc", "").ToString();
                    // The subkey is closed before the comparison, so a match keeps only the subkey
                    // name.
                    checkkey.Close();
                    // The Contains test is case-sensitive, so "Touch" in a DeviceDesc does not
                    // match the keyword "touch".
                    if (!string.IsNullOrEmpty(deviceDesc) && deviceDesc.Contains(keyWord))
                    {
                        value = key;
                        break;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Builds APanelDisplayRegistryValue as "\\?\DISPLAY#&lt;uid&gt;#{…}". It tries three
        /// sources for the uid in order: the display connection found by GetAPanelUID, a scan of
        /// the registry, and a fixed ID for each model.
        /// </summary>
        public void GetValues()
        {
            var path = GetAPanelUID();
            Console.WriteLine(path);
            string uid = null;
            if (!string.IsNullOrEmpty(path))
            {
                uid = path;
                // Turns an instance path into the "#" form. For example
                // "DISPLAY\CMN1127\4&15005666&0&UID51249920" becomes
                // "CMN1127#4&15005666&0&UID51249920".
                uid = uid.Replace("DISPLAY\\", "");
                uid = uid.Replace("\\", "#");
            }
            else
            {
                // The scan reads ControlSet001 directly rather than CurrentControlSet, and looks
                // only at monitors whose names start with CMN.
                string parentPath = string.Format(@"SYSTEM\ControlSet001\Enum\DISPLAY");
                RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(parentPath);

                if (parentKey == null)
                {
                    Console.WriteLine("Can't found {0}", parentPath);
                }
                if (parentKey.SubKeyCount == 0)
                {
                    Console.WriteLine("SubKeyCount == 0");
                }
                string[] subNames = parentKey.GetSubKeyNames();
                foreach (string s in subNames)
                {
                    if (s.ToUpper().StartsWith("CMN"))
                    {
                        RegistryKey subKey = parentKey.OpenSubKey(s);
                        if (subKey != null && subKey.SubKeyCount != 0)
                        {
                            string[] subSubNames = subKey.GetSubKeyNames();
                            foreach (string ss in subSubNames)
                            {
                                // Reads Capabilities through the full key name; a missing value
                                // reads as 0, which is no panel.
                                Object sub = Registry.GetValue(String.Format("{0}\\{1}", subKey.Name, ss), "Capabilities", 0);
                                int value = (int)sub;
                                if (value == 228)
                                {
                                    // The uid joins the monitor subkey and the instance subkey
                                    // with "#", which matches the form produced from
                                    // GetAPanelUID's path.
                                    uid = string.Format("{0}#{1}", s, ss);
                                }

                                if (!string.IsNullOrEmpty(uid))
                                {
                                    break;
                                }
                            }
                            subKey.Close();
                            // Once a uid is found, the outer loop stops as well, so the first
                            // matching instance of the first matching monitor is used.
                            if (!string.IsNullOrEmpty(uid))
                            {
                                break;
                            }
                        }
                        else if (subKey != null)
                        {
                            subKey.Close();
                        }
                    }
                }
                parentKey.Close();
            }
            
            // The model fallback applies only when neither source produced a uid. A model name
            // containing neither "21" nor "31" leaves uid null.
            if (string.IsNullOrEmpty(uid))
            {
                if (_machineName.Contains("21"))
                {
                    uid = @"CMN1127#4&15005666&0&UID51249920";
                }
                else if (_machineName.Contains("31"))
                {
                    uid = @"CMN1346#4&21e21843&0&UID51249920";
                }
            }
            // Assigned on every call, so a later Start replaces the value computed by an earlier
            // one.
            APanelDisplayRegistryValue = @"\\?\DISPLAY#" + uid + @"#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}";
        }

        /// <summary>
        /// Returns the DisplayInstanceName of the first adapter whose connection entry has
        /// VideoOutputTechnology 10, or null if there is none or a call throws.
        /// </summary>
        private string GetAPanelUID()
        {
            string path = null;
            try
            {
                var adapters = DeviceRotate.GetDisplay_DeviceList();
                var monitorConnections = DeviceRotate.GetMonitorConnectionParams();
                DeviceRotate.MonitorConnectionParams monitorCon = null;
                foreach (var adapter in adapters)
                {
                    monitorCon = null;
                    foreach (var con in monitorConnections)
                    {
                        // The adapter and its connection are paired by comparing DriverPath with
                        // DeviceID without regard to letter case. The first equal entry is used.
                        if (con.DriverPath.ToLowerInvariant() == adapter.DeviceID.ToLowerInvariant())
                        {
                            monitorCon = con;
                            break;
                        }
                    }

                    if (monitorCon != null)
                    {
                        if (monitorCon.VideoOutputTechnology == 10)
                        {
                            path = monitorCon.DisplayInstanceName;
                            break;
                        }
                    }
                }
            }
            catch { }
            return path;
        }
    }
}
