using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace AfterCloselidTemp
{
    /// <summary>
    /// Sends synthetic key presses through keybd_event; every sequence holds syncRoot_, so
    /// sequences fired from different threads never interleave.
    /// </summary>
    public class GSensorKeyboardEventHelper
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto,
           CallingConvention = CallingConvention.StdCall)]
        private static extern void keybd_event(
            byte bVk,    //虚拟键值
            byte bScan,   // 一般为0
            uint dwFlags,  //这里是整数类型  0 为按下，2为释放
            UIntPtr dwExtraInfo  //这里是整数类型 一般情况下设成为 0
            );

        private static object syncRoot_ = new object();

        public static void Click_windowKey()
        {
            // 0x5B is the left Windows key; flag 0 presses a key and flag 2 (KEYEVENTF_KEYUP)
            // releases it.
            lock (syncRoot_)
            {

                keybd_event(0x5b, 0, 0, UIntPtr.Zero);

                keybd_event(0x5b, 0, 2, UIntPtr.Zero);

            }
        }
        /// <summary>
        /// 按下Window键+O  锁定转向功能
        /// </summary>
        public static void do_window_plus_o()
        {
            lock (syncRoot_)
            {

                // Modifiers are pressed first and released last; if the order changes, Windows
                // receives a plain letter instead of a shortcut.
                keybd_event(0x5B, 0, 0, UIntPtr.Zero);
                keybd_event(0x4F, 0, 0, UIntPtr.Zero);
                keybd_event(0x4F, 0, 2, UIntPtr.Zero);
                keybd_event(0x5b, 0, 2, UIntPtr.Zero);

            }
        }
        /// <summary>
        /// 执行Window键+L，锁定屏幕
        /// </summary>
        public static void do_window_plus_L()
        {
            lock (syncRoot_)
            {

                keybd_event(0x5b, 0, 0, UIntPtr.Zero);
                keybd_event(0x4C, 0, 0, UIntPtr.Zero);
                keybd_event(0x4C, 0, 2, UIntPtr.Zero);
                keybd_event(0x5b, 0, 2, UIntPtr.Zero);
            }
        }
        //执行win+p 用于多屏切换
        public static void do_window_plus_p()
        {
            lock (syncRoot_)
            {
                keybd_event(0x5b, 0, 0, UIntPtr.Zero);
                // 80 is the decimal virtual-key code for 'P', the same as 0x50.
                keybd_event(80, 0, 0, UIntPtr.Zero);
                keybd_event(80, 0, 2, UIntPtr.Zero);
                keybd_event(0x5b, 0, 2, UIntPtr.Zero);
            }
        }


        //执行win+w 打开功能选择框
        public static void do_window_plus_w()
        {
            lock (syncRoot_)
            {
                keybd_event(0x5b, 0, 0, UIntPtr.Zero);
                keybd_event(87, 0, 0, UIntPtr.Zero);
                keybd_event(87, 0, 2, UIntPtr.Zero);
                keybd_event(0x5b, 0, 2, UIntPtr.Zero);
            }
        }


        public static void do_window_plus_d()
        {
            lock (syncRoot_)
            {
                keybd_event(0x5b, 0, 0, UIntPtr.Zero);
                keybd_event(68, 0, 0, UIntPtr.Zero);
                keybd_event(68, 0, 2, UIntPtr.Zero);
                keybd_event(0x5b, 0, 2, UIntPtr.Zero);
            }
        }

        public static void do_window_plus_q()
        {
            lock (syncRoot_)
            {
                keybd_event(0x5b, 0, 0, UIntPtr.Zero);
                keybd_event(81, 0, 0, UIntPtr.Zero);
                keybd_event(81, 0, 2, UIntPtr.Zero);
                keybd_event(0x5b, 0, 2, UIntPtr.Zero);
            }
        }
        public static void do_Enter()
        {
            lock (syncRoot_)
            {
                keybd_event(13, 0, 0, UIntPtr.Zero); // Enter
                keybd_event(13, 0, 2, UIntPtr.Zero); // Enter
            }
        }
        /// <summary>
        /// 粘贴快捷键Ctrl+V
        /// </summary>
        public static void do_Ctrl_plus_V()
        {
            lock (syncRoot_)
            {
                keybd_event(17, 0, 0, UIntPtr.Zero); // Ctrl 键位码是17 
                keybd_event(86, 0, 0, UIntPtr.Zero); // V 键位码是86 
                // The 100 ms pause with V held gives the target window time to see Ctrl+V before
                // the release.
                System.Threading.Thread.Sleep(100);
                keybd_event(86, 0, 2, UIntPtr.Zero); // 释放按键 
                keybd_event(17, 0, 2, UIntPtr.Zero); // 释放按键 
            }
        }
        /// <summary>
        /// 按下Ctrl+Esc
        /// </summary>
        public static void do_Ctrl_plus_ESC()
        {
            lock (syncRoot_)
            {
                keybd_event(17, 0, 0x00, UIntPtr.Zero); // Ctrl 键位码是17 
                keybd_event(27, 0, 0x00, UIntPtr.Zero); // Esc 键位码是27
                keybd_event(27, 0, 0x2, UIntPtr.Zero);  // 释放按键 
                keybd_event(17, 0, 0x2, UIntPtr.Zero); // 释放按键 
            }
        }
        public static void do_Ctrl_Alt_Up()
        { 
            lock (syncRoot_)
            {
                // The keys are pressed Ctrl, Alt, Up and released in reverse order, keeping the
                // modifiers held around the arrow press.
                keybd_event(17, 0, 0x00, UIntPtr.Zero); // Ctrl 键位码是17 
                keybd_event(18, 0, 0x00, UIntPtr.Zero); // Alt
                keybd_event(38, 0, 0x00, UIntPtr.Zero); // Up
                keybd_event(38, 0, 0x2, UIntPtr.Zero);  // 释放按键 
                keybd_event(18, 0, 0x2, UIntPtr.Zero); // 释放按键 
                keybd_event(17, 0, 0x2, UIntPtr.Zero); // 释放按键 
            }
        }
    }

    public enum WinError : int
    {
        ERROR_SUCCESS = 0
    }

    public static class DisplayConfigFlags
    {
        /// <summary>
        /// QueryDisplayConfig flag: the paths and modes of the current database.
        /// </summary>
        public const uint QDC_DATABASE_CURRENT = 0x00000004;
    }

    public class WinApi
    {
        #region Defines

        /// <summary>
        /// Default rotation.
        /// </summary>
        public const uint DMDO_DEFAULT = 0;
        /// <summary>
        /// Rotation 90.
        /// </summary>
        public const uint DMDO_90 = 1;
        /// <summary>
        /// Rotation 180.
        /// </summary>
        public const uint DMDO_180 = 2;
        /// <summary>
        /// Rotation 270.
        /// </summary>
        public const uint DMDO_270 = 3;
        /// <summary>
        /// Used when registering mirror driver.
        /// </summary>
        public const int CCHDEVICENAME = 32;
        /// <summary>
        /// Used when registering mirror driver.
        /// </summary>
        public const int CCHFORMNAME = 32;

        #endregion

        #region Structs

        /// <summary>
        /// Field order and sizes must match the native ANSI DEVMODE exactly, because Marshal.SizeOf
        /// of this struct becomes dmSize and tells Windows which layout it is reading.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;// CCHDEVICENAME equivalent to 32
            [MarshalAs(UnmanagedType.U2)]
            public ushort dmSpecVersion;
            [MarshalAs(UnmanagedType.U2)]
            public ushort dmDriverVersion;
            [MarshalAs(UnmanagedType.U2)]
            public ushort dmSize;
            [MarshalAs(UnmanagedType.U2)]
            public ushort dmDriverExtra;
            [MarshalAs(UnmanagedType.U4)]
            public DEVMODE_Flags dmFields;
            public POINTL dmPosition;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmDisplayOrientation;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmDisplayFixedOutput;
            [MarshalAs(UnmanagedType.I2)]
            public short dmColor;
            [MarshalAs(UnmanagedType.I2)]
            public short dmDuplex;
            [MarshalAs(UnmanagedType.I2)]
            public short dmYResolution;
            [MarshalAs(UnmanagedType.I2)]
            public short dmTTOption;
            [MarshalAs(UnmanagedType.I2)]
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;// CCHFORMNAME equivalent to 32
            [MarshalAs(UnmanagedType.U2)]
            public ushort dmLogPixels;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmBitsPerPel;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmPelsWidth;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmPelsHeight;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmDisplayFlags;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmDisplayFrequency;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmICMMethod;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmICMIntent;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmMediaType;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmDitherType;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmReserved1;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmReserved2;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmPanningWidth;
            [MarshalAs(UnmanagedType.U4)]
            public uint dmPanningHeight;
        };

        [StructLayout(LayoutKind.Sequential)]
        public struct POINTL
        {
            [MarshalAs(UnmanagedType.I4)]
            public int x;
            [MarshalAs(UnmanagedType.I4)]
            public int y;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct DISPLAY_DEVICE
        {
            [MarshalAs(UnmanagedType.U4)]
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            [MarshalAs(UnmanagedType.U4)]
            public Display_Device_Stateflags StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        #endregion

        #region Enums

        /// <summary>
        /// The member order sets the integers passed to and read from NTrigSensorRotation.dll:
        /// LANDSCAPE=0 through PORTRAIT_FLIP=3, UNKNOWN=4.
        /// </summary>
        public enum NTrigDriverOrientation
        {
            LANDSCAPE,
            PORTRAIT,
            LANDSCAPE_FLIP,
            PORTRAIT_FLIP,
            UNKNOWN   
        }
        public enum DEVMODE_SETTINGS
        {
            ENUM_REGISTRY_SETTINGS = -2,
            ENUM_CURRENT_SETTINGS = -1
        }
        public enum DEVMODE_Flags : int
        {
            DM_POSITION = 0x00000020,
            DM_BITSPERPEL = 0x00040000,
            DM_PELSWIDTH = 0x00080000,
            DM_PELSHEIGHT = 0x00100000,
            DM_DISPLAYFLAGS = 0x00200000,
            DM_DISPLAYFREQUENCY = 0x00400000
        }
        private enum DISP_CHANGE : int
        {
            Successful = 0,
            Restart = 1,
            Failed = -1,
            BadMode = -2,
            NotUpdated = -3,
            BadFlags = -4,
            BadParam = -5,
            BadDualView = -6
        }
        /// <summary>
        /// Flags.
        /// </summary>
        public enum DeviceFlags
        {
            CDS_UPDATEREGISTRY = 0x00000001,
            CDS_TEST = 0x00000002,
            CDS_FULLSCREEN = 0x00000004,
            CDS_GLOBAL = 0x00000008,
            CDS_SET_PRIMARY = 0x00000010,
            CDS_VIDEOPARAMETERS = 0x00000020,
            CDS_RESET = 0x40000000,
            CDS_NORESET = 0x10000000
        };
        /// <summary>
        /// Display Setting Results.
        /// </summary>
        public enum DisplaySetting_Results
        {
            DISP_CHANGE_SUCCESSFUL = 0,
            DISP_CHANGE_RESTART = 1,
            DISP_CHANGE_FAILED = -1,
            DISP_CHANGE_BADMODE = -2,
            DISP_CHANGE_NOTUPDATED = -3,
            DISP_CHANGE_BADFLAGS = -4,
            DISP_CHANGE_BADPARAM = -5
        };
        public enum Display_Device_Stateflags : int
        {
            DISPLAY_DEVICE_ATTACHED_TO_DESKTOP = 0x0000001,
            DISPLAY_DEVICE_MULTI_DRIVER = 0x0000002,
            DISPLAY_DEVICE_PRIMARY_DEVICE = 0x0000004,
            DISPLAY_DEVICE_MIRRORING_DRIVER = 0x0000008,
            DISPLAY_DEVICE_VGA_COMPATIBLE = 0x0000010,
            DISPLAY_DEVICE_MODESPRUNED = 0x08000000
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Create a new DEVMODE with initialized parameter values.
        /// </summary>
        /// <returns>The new DEVMODE (always size == sizeof(DEVMODE)).</returns>
        public static DEVMODE NewDevMode()
        {
            DEVMODE devMode = new DEVMODE();
            devMode.dmDeviceName = new String(new char[31]);
            devMode.dmFormName = new String(new char[31]);
            // dmSize has to be set before the struct goes to EnumDisplaySettings or
            // ChangeDisplaySettings; the Win32 calls use it to identify the structure version.
            devMode.dmSize = (ushort)Marshal.SizeOf(devMode);
            return devMode;
        }

        #endregion

        #region Classes

        public class NTrigDriverDLL
        {
            [DllImport("NTrigSensorRotation.dll")]
            static extern bool fnNTrigSensorRotationInit();
            [DllImport("NTrigSensorRotation.dll")]
            static extern bool fnNTrigSensorRotationDeinit();
            [DllImport("NTrigSensorRotation.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern bool fnNTrigSensorRotationRotate(
NTrigDriverOrientation rotate);
            [DllImport("NTrigSensorRotation.dll")]
            static extern int fnNTrigSensorGetOrientation();

            /// <summary>
            /// Each call does Init, Rotate, Deinit; Deinit still runs when an earlier step fails,
            /// and the result is true only if all three succeed.
            /// </summary>
            public static bool SetRotate(NTrigDriverOrientation rotate)
            {
                bool result = fnNTrigSensorRotationInit();
                result &= fnNTrigSensorRotationRotate(rotate);
                result &= fnNTrigSensorRotationDeinit();
                return result;
            }

            /// <summary>
            /// nTrigRotate stays unchanged if the read throws; the driver integer is cast
            /// unchecked, so a value outside 0-4 gives an enum value with no name.
            /// </summary>
            public static bool GetRotate(ref NTrigDriverOrientation nTrigRotate)
            {
                bool result = fnNTrigSensorRotationInit();
                int iresult = 0;
                try
                {

                    iresult = fnNTrigSensorGetOrientation();
                    // The result reflects only Init and Deinit, so true does not prove that the
                    // orientation read worked.
                    nTrigRotate = (NTrigDriverOrientation)(iresult);

                }
                catch (Exception ex)
                {
                    MessageBox.Show("result : " + iresult.ToString());
                    MessageBox.Show(ex.Message);
                }

                result &= fnNTrigSensorRotationDeinit();
                return result;
            }
        }

        public class User_32
        {
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern bool EnumDisplayDevices(
            string lpDevice,// device name
            int iDevNum,// display device
            ref DISPLAY_DEVICE lpDisplayDevice,
            // device information
            int dwFlags);

            [DllImport("user32.dll")]
            public static extern int ChangeDisplaySettings(
            ref DEVMODE devMode,
            int flags);

            [DllImport("user32.dll")]
            public static extern bool GetAutoRotationState(
            ref tagAR_STATE input);


///<summary>
/// Changes the settings of the specified display device so that it uses
/// the desired viewing mode. Changing the settings of a display device
/// does not affect other display devices or child display devices.
///</summary>
///<remarks>
/// One of the following values is returned on success:
/// 
/// DISP_CHANGE_SUCCESSFUL, DISP_CHANGE_RESTART
/// 
/// The system should be restarted for the graphics mode change to
/// take effect.
/// 
/// One of the following values is returned on failure:
/// 
/// DISP_CHANGE_BADFLAGS, DISP_CHANGE_BADMODE, DISP_CHANGE_BADPARAM,
/// DISP_CHANGE_FAILED, DISP_CHANGE_NOTUPDATED
/// 
/// NOTES:
/// 
/// Only uses the following fields of DEVMODE
/// 
/// int dmSize; 
/// int dmBitsPerPel; 
/// int dmPelsWidth; 
/// int dmPelsHeight; 
/// int dmDisplayFlags; 
/// int dmDisplayFrequency; 
/// 
/// Since the dmSize member is used to identify the version of the DEVMODE
/// structure, when writing an application that compiles under both
/// Windows 95 and Windows NT 4.0, specify sizeof(DEVMODE) - CCHDEVICENAME
/// in the dmSize member.
///</remarks> 
            [DllImport("user32.dll", CharSet=CharSet.Ansi)]
            public static extern int ChangeDisplaySettingsEx (
                string lpszDeviceName,
                [In] ref DEVMODE lpDevMode,
                IntPtr hwnd,
                int dwFlags,
                IntPtr lParam
            );

///<summary>
/// Retrieves information about one of the graphics modes for a display device.
/// To obtain information for all of a display device's graphics modes, make a
/// series of calls to this function.
///</summary>
///<remarks>
/// When you call EnumDisplaySettings with iModeNum set to zero, the operating
/// system initializes and caches information about the display device. When
/// you call EnumDisplaySettings with iModeNum set to a non-zero value, the
/// function returns the information that was cached.
/// 
/// Since the dmSize member of DEVMODE is used to identify the version of the
/// DEVMODE structure, when writing an application that compiles under both
/// Windows 95 and Windows NT 4.0, specify sizeof(DEVMODE) - CCHDEVICENAME
/// in the dmSize member.
///</remarks>
            [DllImport("user32.dll", CharSet=CharSet.Ansi)]
            public static extern int EnumDisplaySettings (
                string deviceName,
                int modeNum,
                ref DEVMODE devMode
            );

            [DllImport("user32.dll", CharSet = CharSet.Ansi)]
            private static extern int GetDisplayConfigBufferSizes(
                [In] uint flags,
                out uint numPathArrayElements,
                out uint numModeArrayElements
             );

            private static DISPLAYCONFIG_PATH_INFO displayConfig_PATH_INFO;

            private static DISPLAYCONFIG_MODE_INFO displayConfig_MODE_INFO;

            [DllImport("user32.dll", CharSet = CharSet.Ansi)]
            private static extern int QueryDisplayConfig(
                [In] uint flags,
                ref uint numPathArrayElements,
                IntPtr pathArray,
                ref uint numModeArrayElements,
                IntPtr modeArray,
                ref int currentTopologyId
             );

/// <summary>
/// Returns the active display topology, or FORCE_UINT32 as a "could not tell" marker when either
/// query fails or the id is not one of the four known topologies.
/// </summary>
public static DISPLAYCONFIG_TOPOLOGY_ID Get_Display_State()
{
    DISPLAYCONFIG_TOPOLOGY_ID state = DISPLAYCONFIG_TOPOLOGY_ID.DISPLAYCONFIG_TOPOLOGY_FORCE_UINT32;
    uint pathCount = 0;
    uint modeCount = 0;
    int status = -1;

    // Flag 1u (QDC_ALL_PATHS) asks for buffer sizes that cover all paths, active or not.
    status = GetDisplayConfigBufferSizes(
                1u,
                out pathCount, out modeCount);

    //成功：wincommon.ERROR_SUCCESS
    if (status != (int)WinError.ERROR_SUCCESS)
        return state;

    uint pathsize = (uint)Marshal.SizeOf(displayConfig_PATH_INFO);
    uint modesize = (uint)Marshal.SizeOf(displayConfig_MODE_INFO);
    // The buffers are sized as count times struct size, using the counts from
    // GetDisplayConfigBufferSizes; they hold the path and mode arrays QueryDisplayConfig writes
    // into.
    IntPtr pathArray = Marshal.AllocHGlobal((int)(pathCount * pathsize));
    IntPtr modeArray = Marshal.AllocHGlobal((int)(modeCount * modesize));
    int topologyId = 0;

    status = QueryDisplayConfig(
                DisplayConfigFlags.QDC_DATABASE_CURRENT,
                ref pathCount, pathArray, ref modeCount, modeArray, ref topologyId);

    // Only the topology id is used, so the buffers are freed right after the query, before its
    // status is checked.
    Marshal.FreeHGlobal(pathArray);
    Marshal.FreeHGlobal(modeArray);
    //成功：wincommon.ERROR_SUCCESS
    if (status != (int)WinError.ERROR_SUCCESS)
        return state;

    // The topology id comes back through an int and is cast through uint so that high-bit enum
    // values map to the right member.
    DISPLAYCONFIG_TOPOLOGY_ID id = (DISPLAYCONFIG_TOPOLOGY_ID)(uint)topologyId;
    switch (id)
    {
        case DISPLAYCONFIG_TOPOLOGY_ID.DISPLAYCONFIG_TOPOLOGY_INTERNAL:
        case DISPLAYCONFIG_TOPOLOGY_ID.DISPLAYCONFIG_TOPOLOGY_CLONE:
        case DISPLAYCONFIG_TOPOLOGY_ID.DISPLAYCONFIG_TOPOLOGY_EXTEND:
        case DISPLAYCONFIG_TOPOLOGY_ID.DISPLAYCONFIG_TOPOLOGY_EXTERNAL:
            state = id;
            break;
        default:
        break;
    }
    return state;
}


/// <summary>
/// Turns the topology into the app's display mode: internal maps to PC screen only, clone to
/// duplicate, extend to extend, external to second screen only, and FORCE_UINT32 to NONE.
/// </summary>
public static EDisplayState GetStates()
{
            DISPLAYCONFIG_TOPOLOGY_ID state = Get_Display_State();
    
    switch (state)
    {
        case DISPLAYCONFIG_TOPOLOGY_ID.DISPLAYCONFIG_TOPOLOGY_INTERNAL:
            return EDisplayState.PC_SCREEN_ONLY;
        case DISPLAYCONFIG_TOPOLOGY_ID.DISPLAYCONFIG_TOPOLOGY_CLONE:
            return EDisplayState.DUPLICATE;
        case DISPLAYCONFIG_TOPOLOGY_ID.DISPLAYCONFIG_TOPOLOGY_EXTEND:
            return EDisplayState.EXTEND;
        case DISPLAYCONFIG_TOPOLOGY_ID.DISPLAYCONFIG_TOPOLOGY_EXTERNAL:
            return EDisplayState.SECOND_SCREEN_ONLY;
        case DISPLAYCONFIG_TOPOLOGY_ID.DISPLAYCONFIG_TOPOLOGY_FORCE_UINT32:
            return EDisplayState.NONE;

        // Any other value falls back to PC screen only, but Get_Display_State never returns one.
        default:
            return EDisplayState.PC_SCREEN_ONLY;
    }

}

        }

        #endregion
    }
}
