/*
 * Builds the registry entries of a laptop's touch screen, pen, panel display and Digimon mapping,
 * with both mappings pointing at another display. It then expects TouchPenCheckManager, after
 * GetKeys and GetValues, to report the mapping wrong, rewrite it with SetTouchDefaultReg, and
 * report it right.
 */
using Microsoft.Win32;
using TaijiToast;
using Xunit;

namespace Tests
{
    public class TouchPenCheckManagerTests
    {
        const string Hid = @"SYSTEM\CurrentControlSet\Enum\HID\";
        const string Digimon = @"SOFTWARE\Microsoft\Wisp\Pen\Digimon";
        const string Interface = "#{4d1e55b2-f16f-11cf-88cb-001111000030}";

        [Fact]
        public void The_touch_and_pen_entries_are_checked_and_pointed_at_the_A_panel()
        {
            // The test run's registry (MONO_REGISTRY_PATH), laid out as on the laptop; Mono gives
            // key names in lower case, so the names here are too.
            RegistryKey machine = Registry.LocalMachine;
            machine.CreateSubKey(@"SYSTEM\HardwareConfig\Current").SetValue("SystemProductName", "taichi21");
            machine.CreateSubKey(Hid + @"vid_1b96&pid_1b05&col03\7&594165a&0&0002").SetValue("DeviceDesc", "touch screen");
            machine.CreateSubKey(Hid + @"vid_1b96&pid_1b05&col02\7&594165a&0&0001").SetValue("DeviceDesc", "pen");
            machine.CreateSubKey(@"SYSTEM\ControlSet001\Enum\DISPLAY\cmn1127\4&15005666&0&UID51249920").SetValue("Capabilities", 228);
            RegistryKey digimon = machine.CreateSubKey(Digimon);
            // Digimon value names are "20-" followed by the HID device's interface path; both
            // values start out naming a display that is not the panel.
            digimon.SetValue(@"20-\\?\HID#vid_1b96&pid_1b05&col03#7&594165a&0&0002" + Interface, @"\\?\DISPLAY#OTHER#0#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}");
            digimon.SetValue(@"20-\\?\HID#vid_1b96&pid_1b05&col02#7&594165a&0&0001" + Interface, @"\\?\DISPLAY#OTHER#0#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}");

            TouchPenCheckManager manager = new TouchPenCheckManager(true);
            manager.GetKeys();
            manager.GetValues();
            Assert.False(manager.CheckTouchRegKey(machine));

            manager.SetTouchDefaultReg(machine);
            Assert.True(manager.CheckTouchRegKey(machine));
            // The expected value is the panel's instance path in interface form: backslashes
            // become '#' and the monitor class GUID is appended. The trailing true makes the
            // comparison ignore case.
            Assert.Equal(@"\\?\DISPLAY#CMN1127#4&15005666&0&UID51249920#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}",
                (string)machine.OpenSubKey(Digimon).GetValue(@"20-\\?\HID#vid_1b96&pid_1b05&col02#7&594165a&0&0001" + Interface), true);
        }
    }
}
