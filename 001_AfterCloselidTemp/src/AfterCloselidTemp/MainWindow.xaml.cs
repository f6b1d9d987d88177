using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
namespace AfterCloselidTemp
{
	//
	// 概要:
	//     AfterCloselidTemp.MainWindow.xaml 的交互逻辑
	public partial class MainWindow : Window
	{
		//
		// 概要:
		//     Sets the window styles.
		//
		// 参数:
		//   hwnd:
		//     The hwnd.
		//
		//   nIndex:
		//     Index of the n.
		//
		//   dwNewLong:
		//     The dw new long.
		//
		// 返回结果:
		//     System.Int32.
		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		public static extern int SetWindowLong(IntPtr hwnd, int nIndex, int dwNewLong);

		//
		// 概要:
		//     Brings the window to top.
		//
		// 参数:
		//   hwnd:
		//     The hwnd.
		//
		// 返回结果:
		//     System.Int32.
		[DllImport("user32.dll", EntryPoint = "BringWindowToTop")]
		public static extern int BringWindowToTop(IntPtr hwnd);

		//
		// 概要:
		//     Registers the power setting notification.
		//
		// 参数:
		//   hRecipient:
		//     The h recipient.
		//
		//   PowerSettingGuid:
		//     The power setting unique.
		//
		//   Flags:
		//     The flags.
		//
		// 返回结果:
		//     IntPtr.
		/// <summary>
        /// 注册电源通知
        /// </summary>
        /// <param name="hRecipient">窗体句柄</param>
        /// <param name="PowerSettingGuid">电源唯一码</param>
        /// <param name="Flags">固定值 0</param>
        /// <returns>注册对象句柄</returns>
        [DllImport("User32", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, Int32 Flags);

        /// <summary>
        /// 这个函数将使用户工作站锁定处于最初始的状态，需要输入正确密码才能返回之前的用户操作界面。操作成功返回非0，操作失败返回0
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
		private static extern bool LockWorkStation();

		//
		// 概要:
		//     Sends the message.
		//
		// 参数:
		//   hWnd:
		//     The h WND.
		//
		//   Msg:
		//     The MSG.
		//
		//   wParam:
		//     The w param.
		//
		//   lParam:
		//     The l param.
		//
		// 返回结果:
		//     IntPtr.
		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

		//
		// 概要:
		//     Registers the window message.
		//
		// 参数:
		//   lpString:
		//     The lp string.
		//
		// 返回结果:
		//     System.UInt32.
		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern uint RegisterWindowMessage(string lpString);

		//
		// 概要:
		//     Finds the window.
		//
		// 参数:
		//   lpClassName:
		//     Name of the lp class.
		//
		//   lpWindowName:
		//     Name of the lp window.
		//
		// 返回结果:
		//     IntPtr.
		[DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = false)]
		private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        //
        // 概要:
        //     合盖开关状态变化的电源设置 GUID
        private Guid GUID_LIDSWITCH_STATE_CHANGE = new Guid(0xba3e0f4d, 0xb817, 0x4094, 0xa2, 0xd1, 0xd5, 0x63, 0x79, 0xe6, 0xa0, 0xf3);

		private const int GWL_EXSTYLE = -20;

		private const int WS_EX_TOOLWINDOW = 128;

		private const int _screenLock = 57;

		//
		// 概要:
		//     Command code:广播电源通知，Wparam指出通知类型
		private const int WM_POWERBROADCAST = 536;

		private const int ScreenChange = 126;

		//
		// 概要:
		//     Command code:电源状态设置
		private const int PBT_POWERSETTINGCHANGE = 32787;

		private const int WM_TOUCHHITTESTING = 589;

		private const int WM_NCHITTEST = 132;

		private const int WM_NCACTIVATE = 134;

		//
		// 概要:
		//     The device notify handles the window
		private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

		private System.Timers.Timer _timer;

		private StandByTimeManager _standByTimeManager;

		private bool getstandbyTime;

		//
		// 概要:
		//     Initializes a new instance of the System.Windows.Window class.
		public MainWindow()
		{
			// If the window cannot be built, SetClose runs with getstandbyTime still false, so no
			// timeout is rewritten and the app only closes.
			try
			{
				InitializeComponent();
			}
			catch
			{
				SetClose();
				return;
			}
			try
			{
				_standByTimeManager = new StandByTimeManager();
				// Subscribe before StartToRun so the finished query always finds a handler and
				// cannot be missed.
				_standByTimeManager.GotStandByTimeEvent += _standByTimeManager_GotStandByTimeEvent;
				_standByTimeManager.StartToRun();
				// Attached only if the manager was created and started without throwing; otherwise
				// no power or session hooks are installed.
				SourceInitialized += MainWindow_SourceInitialized;
			}
			catch
			{
			}
		}

		//
		// 概要:
		//     _s the standby time manager_ got stand by time event.
		private void _standByTimeManager_GotStandByTimeEvent()
		{
			// Set before the timeouts change, so any later SetClose knows that the saved values
			// must be written back.
			this.getstandbyTime = true;
			// powercfg -change takes minutes, so 1 means one minute on AC; the next line does the
			// same for battery.
			this.RunProcess("powercfg.exe", "-change -standby-timeout-ac 1");
			this.RunProcess("powercfg.exe", "-change -standby-timeout-dc 1");
			// The result is ignored; the lock raised here is a SessionLock, which
			// SystemEvents_SessionSwitch deliberately lets pass.
			LockWorkStation();
		}

		//
		// 概要:
		//     Registers for power notifications.
		private void RegisterForPowerNotifications()
		{
			// Registers Windows[0], the first window of the application, rather than this
			// instance; notifications reach WndProc only while that is this window.
			var winHandle = new WindowInteropHelper(Application.Current.Windows[0]).Handle;
            RegisterPowerSettingNotification(winHandle, ref this.GUID_LIDSWITCH_STATE_CHANGE, DEVICE_NOTIFY_WINDOW_HANDLE);
		}

		//
		// 概要:
		//     Handles the SourceInitialized event of the MainWindow control.
		//
		// 参数:
		//   sender:
		//     The source of the event.
		//
		//   e:
		//     The System.EventArgs instance containing the event data.
		private void MainWindow_SourceInitialized(object sender, EventArgs e)
		{
			try
			{
				this.RegisterForPowerNotifications();
				var hWnd = new WindowInteropHelper(this).Handle;
                // Without this hook WM_POWERBROADCAST never reaches WndProc and the lid change is
                // never seen.
                HwndSource.FromHwnd(hWnd).AddHook(this.WndProc);
 
                SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;

                try
                {
                    var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                    // RealTime may be refused or lowered by the system; any failure is ignored and
                    // the process keeps its current priority.
                    currentProcess.PriorityClass = System.Diagnostics.ProcessPriorityClass.RealTime;
                }
                catch
                {

                }
                // Hidden only after the handle exists, so the window still receives power and
                // session messages while invisible.
                this.Hide();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				SetClose();
			}
		}

		//
		// 概要:
		//     Runs the process.
		//
		// 参数:
		//   fileName:
		//     The file name.
		//
		//   arguments:
		//     The arguments.
		private void RunProcess(string fileName, string arguments)
		{
			try
			{
				System.Diagnostics.Process process = new System.Diagnostics.Process();
				process.StartInfo.FileName = fileName;
				process.StartInfo.Arguments = arguments;
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.CreateNoWindow = true;
				process.Start();
				process.Dispose();
			}
			catch (Exception)
			{
			}
		}

		//
		// 概要:
		//     Sets the close.
		private void SetClose()
		{
			if (this.getstandbyTime)
			{
				try
				{
					// The manager keeps seconds and powercfg wants minutes: 900 becomes 15.
					// Integer division truncates, so 90 becomes 1 and 30 becomes 0.
					int acMinutes = this._standByTimeManager.ACStandByTime / 60;
					int dcMinutes = this._standByTimeManager.DCStandByTime / 60;
					this.RunProcess("powercfg.exe", "-change -standby-timeout-ac " + acMinutes);
					this.RunProcess("powercfg.exe", "-change -standby-timeout-dc " + dcMinutes);
				}
				catch
				{
				}
			}
			// Closes whether or not the timeouts were restored.
			Close();
		}

		//
		// 概要:
		//     Handles the SessionSwitch event of the SystemEvents control.
		//
		// 参数:
		//   sender:
		//     The source of the event.
		//
		//   e:
		//     The System.Microsoft.Win32.SessionSwitchEventArgs instance containing the event
		//     data.
		private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
		{
			// Logon and unlock restore and exit; logoff and lock are ignored, so the lock this app
			// causes itself does not end it.
			if (e.Reason == SessionSwitchReason.SessionLogon)
			{
                SetClose();
                return;
			}
			if (e.Reason == SessionSwitchReason.SessionLogoff)
			{
				return;
			}
			if (e.Reason == SessionSwitchReason.SessionLock)
			{
				return;
			}
			if (e.Reason == SessionSwitchReason.SessionUnlock)
			{
                SetClose();
            }
		}

		//
		// 概要:
		//     Wnds the proc.
		//
		// 参数:
		//   hwnd:
		//     The hwnd.
		//
		//   msg:
		//     The MSG.
		//
		//   wParam:
		//     The w param.
		//
		//   lParam:
		//     The l param.
		//
		//   handled:
		//     If set to true [handled].
		//
		// 返回结果:
		//     IntPtr.
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			string errorStr = null;
			try
			{
				// wParam is tested against _screenLock only for power broadcasts, before the power
				// check; a value too large for Int32 throws and is swallowed below.
				int num = wParam.ToInt32();
				if (msg == WM_POWERBROADCAST && num == _screenLock)
				{
					SetClose();
				}
				if (msg == WM_POWERBROADCAST)
				{
					this.OnPowerBroadcast(wParam, lParam, ref errorStr);
				}
			}
			catch (Exception)
			{
			}
			// handled is never set, so every message still goes on to normal WPF processing.
			return IntPtr.Zero;
		}
		private void OnPowerBroadcast(IntPtr wParam, IntPtr lParam, ref string errorStr)
		{
			if ((int)wParam == PBT_POWERSETTINGCHANGE)
			{
				// lParam points to a POWERBROADCAST_SETTING whose payload begins at Data.
				POWERBROADCAST_SETTING setting = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING));
				// Only a lid switch setting with a nonzero first payload byte closes the app;
				// other power settings are ignored.
				if (setting.PowerSetting == GUID_LIDSWITCH_STATE_CHANGE && setting.Data != 0)
				{
					SetClose();
				}
			}
		}
	}
}
