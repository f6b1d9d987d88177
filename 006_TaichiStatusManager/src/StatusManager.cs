/*
 * Tracks lid, display and auto-rotation state for a device with two built-in panels. AfterCloseLid
 * moves output to the A panel at orientation 2 and enables the G-sensor; AfterOpenLid returns to
 * the B panel at orientation 0 and disables it. Hardware is reached through WMI ACPI helpers, a
 * panel-switching library, and the user32 display and auto-rotation APIs. The user's auto-rotate
 * choice is saved to a text file and later restored by sending Win+O, the Windows rotation-lock
 * shortcut. Sensor events are moved to the UI dispatcher and delayed by one-shot timers, and
 * background threads poll rotation and clear the first-start flags these paths share.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using AfterCloselidTemp;
using static AfterCloselidTemp.WinApi;
using System.Drawing;

namespace TaichiStatusManager
{
    public class StatusManager
    {
        static object _lockObj = new object();
        public Dispatcher UIDispatcher;
        private static int logTime = 0;

        /// <summary>
        /// Last known display mode. The polling loop refreshes it from User_32.GetStates and the
        /// lid handlers set it directly; both lid handlers skip their work when it already matches,
        /// unless forced.
        /// </summary>
        private EDisplayState CurDisplayState;
        public delegate void GSensorStatusChangeHandler(bool hasSensor);
        public event GSensorStatusChangeHandler GSensorStatusChangeEvent;

        [DllImport("WMIProc.dll")]
        private static extern bool InitializeATKACPIDevice();
        [DllImport("WMIProc.dll")]
        private static extern bool UninitializeATKACPIDevice();
        [DllImport("WMIProc.dll")]
        private static extern bool One_Method_INT(int szMethod, int iArg, int[] pulReturnValue);
        [DllImport("WMIProc.dll")]
        private static extern bool Two_WMIMethod_INT(int szMethod, int iArg0, int iArg1, int[] pulReturnValue);
        [DllImport("CUIProcX86.dll")]
        public static extern bool is_a_panel();
        [DllImport("CUIProcX86.dll")]
        private static extern int current_screen_count();
        [DllImport("CUIProcX86.dll")]
        private static extern bool set_a_panel_only();
        [DllImport("CUIProcX86.dll")]
        public static extern bool set_b_panel_only();
        [DllImport("CUIProcX86.dll")]
        private static extern bool set_a_panel_only_with_orientation(int width, int height, int orientation);
        [DllImport("CUIProcX86.dll")]
        private static extern bool set_b_panel_only(int width, int height);

        private bool _autoRotate = false;
        public bool AutoRotate
        {
            get
            {
                return _autoRotate;
            }
            set
            {
                _autoRotate = value;
            }
        }

        /// <summary>
        /// When true, both lid handlers leave the panels, rotation and sensor untouched.
        /// </summary>
        public bool ExternalScreenPlugIn = false;
        /// <summary>
        /// 是否使用GSensor
        /// </summary>
        public bool EnableGSensor = false;
        /// <summary>
        /// 合盖是否
        /// </summary>
        public bool LidisClosed = false;
        /// <summary>
        /// 暂停检查屏幕方向变更
        /// </summary>
        private bool PauseCheckRotate = false;

        private static string _settingFolder;
        /// <summary>
        /// 判断是否第一次启动的时候就闭合底盖
        /// </summary>
        private bool _firstIsCloselid = false;
        /// <summary>
        /// When true, AfterOpenLid skips the auto-rotate save and restore. In the first-check
        /// state, an orientation-4 event then reapplies A-panel-only mode instead of toggling
        /// auto-rotate.
        /// </summary>
        public bool SetRotateMode = false;
        /// <summary>
        /// 是否第一次是合盖，且运行过GSensor的检测
        /// </summary>
        private bool lidisClosedWithFirstGSensorStatus = false;
        /// <summary>
        /// 暂停检查GSensor
        /// </summary>
        public bool PauseGSensorOrientationChange = false;
        /// <summary>
        /// Set before the polling thread starts, so repeated Start2Check calls do not start another
        /// loop.
        /// </summary>
        private bool Start2CheckFinish = false;
        /// <summary>
        /// Clears PauseCheckRotate, which both lid handlers set. The polling loop stays idle from a
        /// lid event until this is called.
        /// </summary>
        public void UpdateStatus(bool autoRotate, bool enableGSensor, bool lidisClosed)
        {
            try
            {
                AutoRotate = autoRotate;
                EnableGSensor = enableGSensor;
                LidisClosed = lidisClosed;
            }
            catch
            {
            }
            PauseCheckRotate = false;
        }

        /// <summary>
        /// Unless the display is already PC_SCREEN_ONLY (or forceCheck is set) and no external
        /// screen is present, this saves the auto-rotate choice and turns auto-rotate off if it is
        /// on. It then resets rotation, disables the sensor, switches to the B panel and records
        /// PC_SCREEN_ONLY. PauseCheckRotate is set even when nothing else runs.
        /// </summary>
        public void AfterOpenLid(bool forceCheck, bool saveUserAutoRotate)
        {
            try
            {
                PauseCheckRotate = true;
                if (CurDisplayState != EDisplayState.PC_SCREEN_ONLY || forceCheck)
                {
                    if (!ExternalScreenPlugIn)
                    {
                        bool enableAutoRotate = false;
                        bool realEnable = false;
                        realEnable = GetAutoRotateStates(out enableAutoRotate);
                        // realEnable is false when there is no sensor or Windows reports laptop or
                        // docked mode; then nothing is saved or toggled.
                        if (realEnable&&!SetRotateMode)
                        {
                            if (saveUserAutoRotate)
                            {
                                //从柔板开机而开机盖,或者合盖状态下检查过第一次GSensor状态
                                //保存GSensor设定值
                                if (!_firstIsCloselid && !lidisClosedWithFirstGSensorStatus && LidisClosed)
                                {
                                    SaveAutoRotateStatus(enableAutoRotate);
                                }
                                else if (lidisClosedWithFirstGSensorStatus)
                                {
                                    //return到斷電開機或merge 合盖状态下检查第一次GSensor状态
                                    //状态不一致时才修改
                                    //如果强制返回PC模式，必须是为了恢复用户设定值
                                    //如果用户设定值和CloseLid的Gsensor设定值不一致
                                    if (enableAutoRotate)
                                    {
                                        SaveAutoRotateStatus(enableAutoRotate);
                                    }
                                }
                            }

                            //强制返回PC模式
                            //为了恢复用户设定值
                            //如果用户设定值和CloseLid的Gsensor设定值不一致
                            if (enableAutoRotate)
                            {
                                SetGSensorDoWindowPlusO();
                            }
                        }

                        // Clearing both flags before the mode switch also ends any
                        // CheckAutoRotateChange loop on its next pass.
                        _firstIsCloselid = false;
                        lidisClosedWithFirstGSensorStatus = false;

                        SetRotate(0);
                        SetGSensorStatus(0);
                        SetBPanelOnlyMode();
                        CurDisplayState = EDisplayState.PC_SCREEN_ONLY;
                        //重复設定一次
                        //假設當時Lid是關閉狀態,則屏幕通過此刻的SetRotate(0)之後，Lid Close的感應修改為SetRotate(1)之類的,
                        //會造成此刻之前的SetRotate 0被取消，直到第二次Gsensor改變屏幕方向主動通知到SetRotate(0)之類的,會發現
                        //屏幕方向延遲變化,所以需要此延遲重設一次
                        SetRotate(0);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError("StatusManager-AfterOpenLid:" + ex.Message);
            }
        }
        /// <summary>
        /// Saves the auto-rotate choice with the same first-start rules as AfterOpenLid, but
        /// without requiring the lid to be closed. It changes no display or sensor state.
        /// </summary>
        public void AfterGotoScreenLock()
        {
            bool enableAutoRotate = false;
            bool realEnable = false;
            realEnable = GetAutoRotateStates(out enableAutoRotate);
            if (realEnable)
            {
                /*開機蓋closelid或恢復closelid的時候都會先檢查是否有gsensor，如果有屏幕變成portrait
                 * 同時gsensor會是打開狀態，開蓋之後需要修改成原來的設定
                 * 
                 */
                //从柔板开机而开机盖,或者合盖状态下检查过第一次GSensor状态
                //保存GSensor设定值
                if (!_firstIsCloselid && !lidisClosedWithFirstGSensorStatus)
                {
                    SaveAutoRotateStatus(enableAutoRotate);
                }
                else if (lidisClosedWithFirstGSensorStatus)
                {
                    //如果强制返回PC模式，必须是为了恢复用户设定值
                    //如果用户设定值和CloseLid的Gsensor设定值不一致
                    if (enableAutoRotate)
                    {
                        SaveAutoRotateStatus(enableAutoRotate);
                    }
                }
            }
        }

        /// <summary>
        /// Calls set_b_panel_only with the primary screen size up to 10 times, 100 ms apart, so it
        /// can block for about a second. It returns whether any attempt succeeded.
        /// </summary>
        public static bool SetBPanelOnlyMode()
        {
            bool res = false;
            Rectangle r = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            // Primary bounds of exactly 1024x768 are replaced with 1920x1080 before the native
            // call; any other size is passed as read.
            if (r.Width == 1024 && r.Height == 768)
            {
                r = new Rectangle(0, 0, 1920, 1080);
            }
            int current = 0;     
            while (!res && current < 10)
            {
                res = set_b_panel_only(r.Width, r.Height);
                if (!res)
                {
                    Thread.Sleep(100);
                    current++;
                }
            }
            return res;
        }

        /// <summary>
        /// Writes "1" or "0" to autorotate.txt in the BRIVERIACloselid folder beside the common
        /// documents folder; any failure, including a missing folder, is ignored.
        /// </summary>
        private void SaveAutoRotateStatus(bool enableAutoRotate)
        {
            try
            {
                DirectoryInfo info = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
                string strCommonDocumentRoot = info.Parent.FullName;
                string logFolderPath = strCommonDocumentRoot + "\\" + "BRIVERIACloselid" + "\\";
                string filePath = logFolderPath + "autorotate.txt";
                // Passing false truncates the file, so a successful write leaves only the latest
                // value, 1 or 0.
                StreamWriter writer = new StreamWriter(filePath, false);
                int iVal = enableAutoRotate ? 1 : 0;
                writer.WriteLine(iVal);
                writer.Flush();
                writer.Close();
                writer = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// 读取文件中保存的gsensor状态，这个状态是close lid以前的状态
        /// </summary>
        private bool GetFileAutoRotateStatus()
        {
            // Defaults to true when the file is missing or cannot be read. Otherwise only a first
            // line of exactly "1" gives true; "0", other text or no line at all gives false.
            bool enable = true;

            try
            {
                DirectoryInfo info = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
                string strCommonDocumentRoot = info.Parent.FullName;
                string logFolderPath = strCommonDocumentRoot + "\\" + "BRIVERIACloselid" + "\\";
                string filePath = logFolderPath + "autorotate.txt";
                if (File.Exists(filePath))
                {
                    StreamReader reader = new StreamReader(filePath);
                    string iVal = reader.ReadLine();
                    enable = iVal == "1";
                    reader.Close();
                    reader = null;
                }
            }
            catch (Exception ex)
            {
                ShowError("GetFileAutoRotateStatus error:" + ex.Message);
            }
            return enable;
        }

        /// <summary>
        /// 設定檔存放之處
        /// </summary>
        public static string SettingFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_settingFolder))
                {
                    // Any character above 127 in the roaming AppData path switches to the
                    // machine-wide CommonApplicationData folder. For example, a path whose user
                    // name has non-ASCII letters uses the shared folder, while an all-ASCII path
                    // keeps the per-user one.
                    bool isChineseUser = false;
                    string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    for (int i = 0; i < appData.Length; i++)
                    {
                        if (Convert.ToInt32(appData[i]) > 127)
                        {
                            isChineseUser = true;
                            break;
                        }
                    }

                    _settingFolder = isChineseUser
                        ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                        : Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                    // The closelid subfolder is created on first access, and the result is cached
                    // in the static field, so later calls skip the check.
                    _settingFolder += "\\closelid\\";

                    if (!Directory.Exists(_settingFolder))
                    {
                        Directory.CreateDirectory(_settingFolder);
                    }
                }
                return _settingFolder;
            }
        }

        /// <summary>
        /// Lid closed and sensor unusable: the sensor is enabled, and the saved pre-close choice is
        /// compared with the live one to decide on Win+O. Lid open and sensor usable: auto-rotate
        /// is toggled off if on, then rotation is reset and the sensor disabled before returning.
        /// The other two cases only report realEnable through GSensorStatusChangeEvent.
        /// </summary>
        public void ReflashGSensorStatus()
        {
            bool enableAutoRotate = false;
            bool realEnable = GetAutoRotateStates(out enableAutoRotate);
            if (LidisClosed && !realEnable)
            {
                SetGSensorStatus(1);
                bool lastTimeEnable = GetFileAutoRotateStatus();
                realEnable = GetAutoRotateStates(out enableAutoRotate);
                // Example: saved 1 with live off toggles once, and saved 0 with live on also
                // toggles; saved 1 with live on, or saved 0 with live off, leaves it alone.
                if (realEnable && lastTimeEnable && !enableAutoRotate)//之前设备autorotate为true,但是合盖的时候被程序关掉了
                {
                    SetGSensorDoWindowPlusO();
                }
                else if (realEnable && !lastTimeEnable)
                {
                    if (enableAutoRotate)
                    {
                        SetGSensorDoWindowPlusO();
                    }
                }
            }
            else
            {
                if (!LidisClosed && realEnable)
                {
                    if (enableAutoRotate)
                    {
                        SetGSensorDoWindowPlusO();
                    }
                    SetRotate(0);
                    SetGSensorStatus(0);
                    return;
                }
                if (GSensorStatusChangeEvent != null)
                {
                    GSensorStatusChangeEvent(realEnable);
                }
            }
        }

        /// <summary>
        /// Records whether this is a first run. Unless the display is already SECOND_SCREEN_ONLY
        /// (or forceCheck is set), with no external screen and AScreenIsLock false, it switches to
        /// the A panel, applies StandPadModeRotateNumber and enables the sensor. Only a successful
        /// panel switch sets lidisClosedWithFirstGSensorStatus.
        /// </summary>
        public void AfterCloseLid(bool forceCheck, params bool[] firstRunObj)
        {
            try
            {
                PauseCheckRotate = true;

                // Callers may omit the flag; an omitted, null or empty array means not a first
                // run.
                bool firstRun = (firstRunObj != null && firstRunObj.Length > 0) ? firstRunObj[0] : false;

                _firstIsCloselid = firstRun;

                if (CurDisplayState != EDisplayState.SECOND_SCREEN_ONLY || forceCheck)
                {
                    if (!ExternalScreenPlugIn)
                    {
                        if (!this.AScreenIsLock())
                        {
                            //PAD化切換屏幕模式，否則第2顯示屏開機圖像會是逆時鐘轉90度
                            //Check the available mode that  monitor can support
                            //保存GSensor设定值
                            if (SetAPanelOnlyMode())
                            {
                                //屏幕通過此刻的SetRotate(0)之後，
                                //Lid Close的感應修改為SetRotate(1)之類的,
                                //修改中間的0.1秒會造成閃屏

                                CurDisplayState = EDisplayState.SECOND_SCREEN_ONLY;
                                SetRotate((uint)this.StandPadModeRotateNumber());

                                ///之类情况会导致AUTOROTATE无法disable
                                ///比如盖子一开始就是由开变闭，允许设定gsensor，发现处于PC模式，在执行
                                ///SetGSensorStatus(0); GSensor还启用情况下已经实际禁用了，导致gsensor状态和
                                ///开机前一样不会提示gsensor被启用
                                SetGSensorStatus(1);

                                lidisClosedWithFirstGSensorStatus = true;
                            }
                            else
                            {
                                ShowError("StatusManager-AfterCloseLid: SetAPanelOnlyMode failed");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError("StatusManager-AfterCloseLid:" + ex.Message);
            }
        }

        /// <summary>
        /// Puts the manager in the first-check state, so later save decisions use the enabled-only
        /// rule and orientation events take the first-status branch.
        /// </summary>
        public void AfterPrivacyMode()
        {
            lidisClosedWithFirstGSensorStatus = true;
        }

        /// <summary>
        /// Uses the same 10-try, 100 ms retry and 1024x768 substitution as SetBPanelOnlyMode,
        /// always passing orientation mode 0.
        /// </summary>
        public static bool SetAPanelOnlyMode()
        {
            bool res = false;
            Rectangle r = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            if (r.Width == 1024 && r.Height == 768)
            {
                r = new Rectangle(0, 0, 1920, 1080);
            }
            int current = 0;
            int mode = 0;
            while (!res && current < 10)
            {
                res = set_a_panel_only_with_orientation(r.Width, r.Height, mode);
                if (!res)
                {
                    Thread.Sleep(100);
                    current++;
                }
            }
            return res;
        }
        public StatusManager(Dispatcher uiDispatcher)
        {
            UIDispatcher = uiDispatcher;
            // One monitor is expected when AScreenIsLock reports true and two otherwise; any
            // higher count marks an external screen. Example: AScreenIsLock false and three
            // monitors found gives ExternalScreenPlugIn true.
            int expectedMonitorCount = this.AScreenIsLock() ? 1 : 2;
            ExternalScreenPlugIn = StatusManager.GetDisplayCount() > expectedMonitorCount;
        }

        /// <summary>
        /// Directive to get the display count
        /// </summary>
        /// <returns></returns>
        public static int GetDisplayCount()
        {
            // Counts PnP entities whose service is monitor through WMI. If the query throws, it
            // polls current_screen_count up to 10 times until a positive value appears, which can
            // still end at 0. If that throws too, it assumes 2.
            int iRealDisplayCount = 0;
            try
            {
                System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("select DeviceID from Win32_PnPEntity where service=\"monitor\"");
                if (null != searcher)
                {
                    iRealDisplayCount = (searcher.Get()).Count;
                }
            }
            catch
            {
                try
                {
                    for (int i = 0; i < 10; i++)
                    {
                        iRealDisplayCount = StatusManager.current_screen_count();
                        if (iRealDisplayCount > 0)
                        {
                            break;
                        }
                    }
                }
                catch
                {
                    iRealDisplayCount = 2;

                }

            }
            return iRealDisplayCount;
        }

        public void GSensorOrientationChangeEvent(int orientationValue)
        {
            // Callable from any thread. BeginInvoke queues the work on the UI dispatcher without
            // blocking the caller, which is where the DispatcherTimer below must be created to
            // tick.
            UIDispatcher.BeginInvoke(DispatcherPriority.Send, new Action<int>(GSensorOrientationChangeEvent2), orientationValue);
        }
        public void GSensorOrientationChangeEvent2(int orientationValue)
        {
            //由gsensor那邊的翻轉引起的方向屏幕前端判断是不是警用，不启用不会改变屏幕翻转方向
            bool enableAutoRotate = false;
            bool rotateIsEnable = GetAutoRotateStates(out enableAutoRotate);
            //PauseGSensorOrientationChange表示低电量時屏剛啟用，Gsensor方向抓到不是真的gsensor導致方向會錯置，
            //遇到低電量再bot的時候導致屏方向不對
            if (LidisClosed && (orientationValue >= 0 && !PauseGSensorOrientationChange))
            {
                if (rotateIsEnable)
                {
                    // Handling is delayed 250 ms, or 850 ms for orientation 2, before
                    // GSensorOrientationChangeEvent3 runs.
                    int delay = 250;
                    if (orientationValue == 2)
                    {
                        delay = 850;
                    }

                    // A new timer for every event; each stops itself in OrientationTimer_Tick, so rapid events
                    // each fire once in arrival order.
                    var tmr = new DispatcherTimer();
                    tmr.Tick += new EventHandler(OrientationTimer_Tick);
                    tmr.Tag = orientationValue;
                    tmr.Interval = new TimeSpan(0, 0, 0, 0, delay);
                    tmr.Start();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread from the timer tick and acts only while a first-start flag is set
        /// and the sensor is usable. Orientation 4 turns auto-rotate off if on and starts the
        /// CheckAutoRotateChange watcher, or reapplies the A panel when SetRotateMode is set. Any
        /// other value reconciles the live choice with the saved file and clears the flag.
        /// </summary>
        public void GSensorOrientationChangeEvent3(int orientationValue)
        {
            if (LidisClosed && (orientationValue >= 0 && !PauseGSensorOrientationChange))
            {
                bool enableAutoRotate = false;
                bool realEnable = GetAutoRotateStates(out enableAutoRotate);

                if (realEnable)
                {
                    if (lidisClosedWithFirstGSensorStatus)
                    {
                        //只有第一次啟動回復時接收到gsensor訊號,會觸發gsensor時並無實際改變屏幕翻轉方向的處理
                        //需要在這裡製作processthread的會刷新屏幕方向的功能
                        if (orientationValue == 4)
                        {
                            if (SetRotateMode)
                            {
                                SetAPanelOnlyMode();
                            }
                            else
                            {
                                //reset gsensor status, because system always open autorotation when a device reboot
                                realEnable = GetAutoRotateStates(out enableAutoRotate);
                                if (realEnable)
                                {
                                    if (enableAutoRotate)
                                    {
                                        SetGSensorDoWindowPlusO();
                                    }
                                }

                                // _runningCheckAutoRotateThread is set before the watcher starts,
                                // so a second quick event does not start another.
                                if (!_runningCheckAutoRotateThread)
                                {
                                    Thread t = new Thread(new ThreadStart(CheckAutoRotateChange));
                                    t.IsBackground = true;
                                    _runningCheckAutoRotateThread = true;
                                    t.Start();
                                }
                                else
                                {
                                    Console.WriteLine("");
                                }
                            }
                        }
                        else
                        {
                            if (lidisClosedWithFirstGSensorStatus)
                            {
                                bool lastTimeEnable = GetFileAutoRotateStatus();
                                realEnable = GetAutoRotateStates(out enableAutoRotate);
                                // Win+O is sent when auto-rotate is usable and on while the saved
                                // value is 0, or when it is off (which includes an unusable
                                // sensor) while the saved value is 1.
                                if ((realEnable && enableAutoRotate == true && lastTimeEnable == false)
                                    || (!enableAutoRotate && lastTimeEnable == true))
                                {
                                    SetGSensorDoWindowPlusO();
                                }
                            }
                            // Cleared whichever way the comparison went, so later events skip this
                            // reconciliation.
                            lidisClosedWithFirstGSensorStatus = false;
                        }
                    }
                    else if (_firstIsCloselid)
                    {
                        if (orientationValue != 4)
                        {
                            bool lastTimeEnable = GetFileAutoRotateStatus();
                            realEnable = GetAutoRotateStates(out enableAutoRotate);
                            if ((realEnable && enableAutoRotate == true && lastTimeEnable == false)
                                || (!enableAutoRotate && lastTimeEnable == true))
                            {
                                SetGSensorDoWindowPlusO();
                            }
                            // Cleared only on non-4 events; an orientation-4 event leaves it to
                            // the watcher.
                            _firstIsCloselid = false;
                        }
                        else
                        {
                            //只有第一次啟動回復時接收到gsensor訊號,會觸發gsensor時並無實際改變屏幕翻轉方向的處理
                            //需要在這裡製作processthread的會刷新屏幕方向的功能
                            realEnable = GetAutoRotateStates(out enableAutoRotate);
                            if (realEnable)
                            {
                                if (enableAutoRotate)
                                {
                                    SetGSensorDoWindowPlusO();
                                }
                            }

                            // The flag is set before Start, so a second quick event does not start
                            // a second watcher.
                            if (!_runningCheckAutoRotateThread)
                            {
                                Thread t = new Thread(new ThreadStart(CheckAutoRotateChange));
                                t.IsBackground = true;
                                _runningCheckAutoRotateThread = true;
                                t.Start();
                            }
                            else
                            {
                                Console.WriteLine("");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stopping the timer first makes it one-shot. The Tag carries the orientation captured
        /// when the event arrived.
        /// </summary>
        void OrientationTimer_Tick(object sender, EventArgs e)
        {
            var tmr = sender as DispatcherTimer;
            tmr.Stop();

            this.GSensorOrientationChangeEvent3((int)tmr.Tag);
        }
        /// <summary>
        /// 在第一次啟動并且是closelid 狀態的情况下，gsensor 狀態的方式方式
        /// 在關閉autorotation的时候會接收到gsensor的訊號
        /// </summary>
        private void CheckAutoRotateChange()
        {
            try
            {
                // Polls every 200 ms while either first-start flag is set. The loop stops when the
                // sensor becomes unusable, or clears both flags and stops once auto-rotate reports
                // enabled. The running flag is reset on every exit, including after an exception.
                while (lidisClosedWithFirstGSensorStatus || _firstIsCloselid)
                {
                    _runningCheckAutoRotateThread = true;
                    Thread.Sleep(200);

                    bool enableAutoRotate = false;
                    bool realEnable = false;
                    realEnable = GetAutoRotateStates(out enableAutoRotate);

                    if (!realEnable)
                    {
                        break;
                    }

                    if (enableAutoRotate)
                    {
                        lidisClosedWithFirstGSensorStatus = false;
                        _firstIsCloselid = false;
                        break;
                    }
                }
            }
            catch
            {
            }

            _runningCheckAutoRotateThread = false;
        }

        /// <summary>
        /// Later calls do nothing, because Start2CheckFinish is set before the thread starts.
        /// </summary>
        public void Start2Check()
        {
            if (!Start2CheckFinish)
            {
                Start2CheckFinish = true;
                Thread t = new Thread(new ThreadStart(CheckRotateThread));
                t.IsBackground = true;
                t.Start();
            }
        }

        /// <summary>
        /// Appends to log.txt only when the BRIVERIACloselid folder exists; all failures are
        /// swallowed so logging never throws.
        /// </summary>
        public static void ShowError(string message)
        {
            try
            {
                DirectoryInfo info = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
                string strCommonDocumentRoot = info.Parent.FullName;
                string logFolderPath = strCommonDocumentRoot + "\\" + "BRIVERIACloselid" + "\\";
                if (Directory.Exists(logFolderPath))
                {
                    FileMode mode = FileMode.Append;
                    // Each write increments logTime. When it reaches 30, the next write recreates
                    // the file instead of appending and restarts the count, so the log keeps at
                    // most about 30 messages. Writes are skipped entirely when the folder is
                    // missing.
                    if (logTime >= 30)
                    {
                        mode = FileMode.Create;
                        logTime = 0;
                    }

                    var fs = new FileStream(logFolderPath + "\\log.txt", mode);
                    var writer = new StreamWriter(fs);
                    writer.WriteLine(message);
                    writer.Flush();
                    writer.Close();
                    fs.Close();
                    logTime++;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loops forever on a background thread, checking every 500 ms while unpaused and the lid
        /// is open. A non-zero orientation outside SECOND_SCREEN_ONLY, or one other than
        /// StandPadModeRotateNumber inside it, triggers a synchronous ChangeRotateStatus on the UI
        /// dispatcher. A failed read returns -1, which also triggers it outside SECOND_SCREEN_ONLY.
        /// Exceptions are logged and the loop continues.
        /// </summary>
        private void CheckRotateThread()
        {
            while (true)
            {
                try
                {
                    if (!PauseCheckRotate && !LidisClosed)
                    {
                        int i = GetRotate();
                        CurDisplayState = User_32.GetStates();

                        if ((i != 0 && CurDisplayState != EDisplayState.SECOND_SCREEN_ONLY)
                            || ((CurDisplayState == EDisplayState.SECOND_SCREEN_ONLY) && (StandPadModeRotateNumber() != i)))
                        {
                            Action action = () => ChangeRotateStatus();
                            UIDispatcher.Invoke(action, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ShowError("StatusManager-CheckRotateThread:" + ex.Message);
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Single pass of the polling check. Unlike the loop, it ignores PauseCheckRotate.
        /// </summary>
        public void CheckRotateThread2()
        {
            try
            {
                if (!LidisClosed)
                {
                    int i = GetRotate();
                    CurDisplayState = User_32.GetStates();

                    if ((i != 0 && CurDisplayState != EDisplayState.SECOND_SCREEN_ONLY)
                        || ((CurDisplayState == EDisplayState.SECOND_SCREEN_ONLY) && (StandPadModeRotateNumber() != i)))
                    {
                        Action action = () => ChangeRotateStatus();
                        UIDispatcher.Invoke(action, null);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError("StatusManager-CheckRotateThread:" + ex.Message);
            }
        }

        /// <summary>
        /// Fixed orientation for A-panel-only mode; the lid-close path and both polling checks
        /// compare against it.
        /// </summary>
        private int StandPadModeRotateNumber()
        {
            return 2;
        }

        /// <summary>
        /// Brings the sensor in line with EnableGSensor: it is enabled when wanted but unusable,
        /// and disabled when unwanted but usable.
        /// </summary>
        private void SetGSensorRotate()
        {
            bool enableAutoRotate = false;
            bool realEnable = GetAutoRotateStates(out enableAutoRotate);
            if (EnableGSensor && !realEnable)
            {
                SetGSensorStatus(1);
            }
                //在平板模式下用戶关闭电表然后恢复closelid的状态，现在有一种特殊的情况没有处理
                //会导致以前打开的gsensor无法禁用，需要手动来清除处理
            else if (!EnableGSensor && realEnable)
            {
                SetGSensorStatus(0);
            }
        }

        /// <summary>
        /// PC_SCREEN_ONLY forces orientation 0. SECOND_SCREEN_ONLY gives 0 with the lid closed, or
        /// StandPadModeRotateNumber when is_a_panel is true, AScreenIsLock is false and no external
        /// screen is present. Other display states get only the sensor adjustment.
        /// </summary>
        public void ChangeRotateStatus()
        {
            SetGSensorRotate();

            if (CurDisplayState == EDisplayState.PC_SCREEN_ONLY)
            {
                SetRotate(0);
                //默认启用G-sensor，不需处理
            }
            else if (CurDisplayState == EDisplayState.SECOND_SCREEN_ONLY)
            {
                if (LidisClosed)
                {
                    SetRotate(0);
                }
                else if (is_a_panel() && !this.AScreenIsLock() && !ExternalScreenPlugIn)
                {

                    SetRotate((uint)StandPadModeRotateNumber());
                }
            }
        }

        /// <summary>
        /// Reads a status word through the ACPI WMI helper and returns true when bit value 4 is
        /// set. If the device does not initialise, or a call throws (the exception is logged), it
        /// returns false.
        /// </summary>
        private bool AScreenIsLock()
        {
            bool res = false;
            try
            {
                //PAD化切換屏幕模式，否則第2顯示屏開機圖像會是逆時鐘轉90度
                //判斷是否有支援BDS0包，無的話執行原本硬體lock的方式
                if (InitializeATKACPIDevice())
                {
                    int uCommandValue = 0x00000004;
                    Int32Converter p = new Int32Converter();
                    int[] iReturn = new int[1];
                    //get LID info (CDJMSG.h)
                    One_Method_INT(ParserMethodStr("STSD"), ((int)p.ConvertFromString("0x00050014")), iReturn);

                    if ((iReturn[0] & uCommandValue) == uCommandValue)
                    {
                        res = true;
                    }
                    UninitializeATKACPIDevice();
                }
            }
            catch (Exception ex)
            {
                ShowError("AScreenIsLock : " + ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Index -1 is ENUM_CURRENT_SETTINGS, so this reads the primary display's current
        /// orientation, or returns -1 if the query fails.
        /// </summary>
        private int GetRotate()
        {
            DEVMODE dm = new DEVMODE();
            if (User_32.EnumDisplaySettings(null, -1, ref dm) != 0)
            {
                return (int)dm.dmDisplayOrientation;
            }
            return -1;
        }

        /// <summary>
        /// True while a CheckAutoRotateChange watcher runs. The starter sets it before Start and
        /// the watcher clears it on exit, so orientation events start at most one watcher at a
        /// time.
        /// </summary>
        private bool _runningCheckAutoRotateThread = false;
        /// <summary>
        /// 获取设备hardware上是否支持autorotation和是否允许用户设置
        /// </summary>
        /// <param name="enableAutoRotate"></param>
        /// <returns></returns>
        private bool GetAutoRotateStates(out bool enableAutoRotate)
        {
            // Returns false if the query fails or the state carries the no-sensor, laptop or
            // docked flag. Only when usable does enableAutoRotate reflect the setting (true unless
            // AR_DISABLED is set). Example: a state with only AR_DISABLED returns true with
            // enableAutoRotate false.
            bool realEnable = false;
            enableAutoRotate = false;
            tagAR_STATE states = tagAR_STATE.AR_NOSENSOR;
            bool result = User_32.GetAutoRotationState(ref states);
            if (result)
            {
                if ((states & tagAR_STATE.AR_NOSENSOR) == tagAR_STATE.AR_NOSENSOR)
                {
                    realEnable = false;
                }
                else if ((states & tagAR_STATE.AR_LAPTOP) == tagAR_STATE.AR_LAPTOP)
                {
                    realEnable = false;
                }
                else if ((states & tagAR_STATE.AR_DOCKED) == tagAR_STATE.AR_DOCKED)
                {
                    realEnable = false;
                }
                else
                {
                    realEnable = true;
                }

                if (realEnable)
                {
                    if ((states & tagAR_STATE.AR_DISABLED) == tagAR_STATE.AR_DISABLED)
                    {
                        enableAutoRotate = false;
                    }
                    else
                    {
                        enableAutoRotate = true;
                    }
                }
            }

            return realEnable;
        }

        /// <summary>
        /// Asks the ACPI helper to set the sensor (1 on, 0 off), then polls until usability matches
        /// and raises GSensorStatusChangeEvent with the final usable flag. It returns false in
        /// every case and swallows exceptions, so callers learn the outcome from the event or
        /// GetAutoRotateStates.
        /// </summary>
        public bool SetGSensorStatus(int status)
        {
            bool res = false;

            try
            {
                if (InitializeATKACPIDevice())
                {
                    Int32Converter p = new Int32Converter();
                    int[] iReturn = new int[1];
                    Two_WMIMethod_INT(ParserMethodStr("SVED"), ((int)p.ConvertFromString("0x00060041")), status, iReturn);
                    UninitializeATKACPIDevice();
                }

                //(RDU1)关键的方法SetGSensorStatus(1), SetGSensorOrientation(0);执行完以后，还是以前的状态，原因未知
                //但是经过直接进入系统，然后转屏动作来观察时，gsensot确时是启用的，所以需要在执行此后等待一点时间检查GSensor的状态
                bool enableAutoRotate = false;
                bool realEnable = GetAutoRotateStates(out enableAutoRotate);
                int tryTimeRemain = 10;
                // Example: status 1 with the sensor still unusable waits up to about 1 s (10 × 100
                // ms) before giving up. Any status other than 0 or 1 never waits.
                while ((!realEnable && status == 1)||(realEnable && status==0))
                {
                    if (tryTimeRemain <= 0)
                    {
                        break;
                    }
                    tryTimeRemain--;
                    Thread.Sleep(100);
                    realEnable = GetAutoRotateStates(out enableAutoRotate);
                }

                if (GSensorStatusChangeEvent != null)
                {
                    GSensorStatusChangeEvent(realEnable);
                }
            }
            catch (Exception)
            {

            }

            return res;
        }

        private void SetGSensorDoWindowPlusO()
        {
            GSensorKeyboardEventHelper.do_window_plus_o();
        }

        /// <summary>
        /// Changes the primary display orientation only when it differs. Moving between the 0/180
        /// and 90/270 pairs swaps width and height first; for example, 1920x1080 at 0 becomes
        /// 1080x1920 at 90. Flags 0 applies the mode dynamically without writing it to the
        /// registry, and the result is not checked.
        /// </summary>
        private void SetRotate(uint rotate)
        {
            DEVMODE dm = new DEVMODE();
            if (User_32.EnumDisplaySettings(null, -1, ref dm) != 0)
            {
                if (rotate != dm.dmDisplayOrientation)
                {
                    if (((rotate == (uint)EOrientation.DMDO_0 || rotate == (uint)EOrientation.DMDO_180) && (dm.dmDisplayOrientation == (uint)EOrientation.DMDO_90 || dm.dmDisplayOrientation == (uint)EOrientation.DMDO_270)) ||
                        ((rotate == (uint)EOrientation.DMDO_90 || rotate == (uint)EOrientation.DMDO_270) && (dm.dmDisplayOrientation == (uint)EOrientation.DMDO_0 || dm.dmDisplayOrientation == (uint)EOrientation.DMDO_180)))
                    {
                        uint temp = dm.dmPelsHeight;
                        dm.dmPelsHeight = dm.dmPelsWidth;
                        dm.dmPelsWidth = temp;
                    }

                    dm.dmDisplayOrientation = rotate;
                    User_32.ChangeDisplaySettings(ref dm, 0);
                }
            }
        }

        /// <summary>
        /// Packs the name's bytes big-endian into an int by writing them as hex digits and parsing.
        /// For example, "AB" gives bytes 41 42, text "4142" and value 0x4142. Four single-byte
        /// characters fill 32 bits; longer names make int.Parse throw OverflowException.
        /// </summary>
        private static int ParserMethodStr(string szMethod)
        {
            byte[] szMethodArray = System.Text.Encoding.Default.GetBytes(szMethod);
            string strTemp = "";
            foreach (byte i in szMethodArray)
            {
                strTemp += string.Format("{0:X2}", i);
            }
            return int.Parse(strTemp, System.Globalization.NumberStyles.HexNumber);
        }
    }
}
