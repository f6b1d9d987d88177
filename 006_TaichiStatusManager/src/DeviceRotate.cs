using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using static AfterCloselidTemp.WinApi;

namespace TaichiStatusManager
{
    /// <summary>
    /// Tells which panel is in use, and lists the monitors and their connections so that the
    /// A panel's device can be told from the others.
    /// </summary>
    public class DeviceRotate
    {
        /// <summary>
        /// EnumDisplayDevices flag: DeviceID is then the monitor's device interface path.
        /// </summary>
        private const int EDD_GET_DEVICE_INTERFACE_NAME = 0x00000001;

        /// <summary>
        /// Device interface class of monitors, the last part of a monitor's interface path.
        /// </summary>
        private const string MonitorInterfaceGuid = "{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}";

        public class MonitorConnectionParams
        {
            /// <summary>
            /// The monitor's interface path, as EnumDisplayDevices gives it in DeviceID.
            /// </summary>
            public string DriverPath;
            /// <summary>
            /// The device instance, like DISPLAY\CMN1127\4&amp;15005666&amp;0&amp;UID51249920.
            /// </summary>
            public string DisplayInstanceName;
            public uint VideoOutputTechnology;
        }

        public static bool APanelIsRunning()
        {
            return StatusManager.is_a_panel();
        }

        /// <summary>
        /// Every monitor of every display adapter, DeviceID being its interface path
        /// (\\?\DISPLAY#CMN1127#...#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}).
        /// </summary>
        public static List<DISPLAY_DEVICE> GetDisplay_DeviceList()
        {
            var monitors = new List<DISPLAY_DEVICE>();
            DISPLAY_DEVICE adapter = new DISPLAY_DEVICE();
            adapter.cb = Marshal.SizeOf(adapter);
            DISPLAY_DEVICE monitor = adapter;
            for (int i = 0; User_32.EnumDisplayDevices(null, i, ref adapter, 0); i++)
            {
                for (int j = 0; User_32.EnumDisplayDevices(adapter.DeviceName, j, ref monitor, EDD_GET_DEVICE_INTERFACE_NAME); j++)
                {
                    monitors.Add(monitor);
                }
            }
            return monitors;
        }

        /// <summary>
        /// The monitors' connections from WMI (root\wmi WmiMonitorConnectionParams).
        /// </summary>
        public static List<MonitorConnectionParams> GetMonitorConnectionParams()
        {
            var connections = new List<MonitorConnectionParams>();
            var searcher = new ManagementObjectSearcher("root\\wmi", "SELECT InstanceName, VideoOutputTechnology FROM WmiMonitorConnectionParams");
            foreach (ManagementObject connection in searcher.Get())
            {
                // WMI names the instance with a trailing "_0" after the device instance path.
                string instance = (string)connection["InstanceName"];
                instance = instance.Substring(0, instance.LastIndexOf('_'));
                connections.Add(new MonitorConnectionParams
                {
                    DriverPath = @"\\?\" + instance.Replace('\\', '#') + "#" + MonitorInterfaceGuid,
                    DisplayInstanceName = instance,
                    VideoOutputTechnology = (uint)connection["VideoOutputTechnology"]
                });
            }
            return connections;
        }
    }
}
