/*
 * Drives StatusManager through lid close and open, a sensor refresh, an orientation event and the
 * rotation fix, then reads the display state, the orientation and the auto-rotation state back
 * through User_32. Each test first calls UpdateStatus, and some first bring auto-rotation to
 * AR_DISABLED, so that the result does not depend on what earlier tests left behind.
 */
using System.Windows.Threading;
using AfterCloselidTemp;
using TaichiStatusManager;
using Xunit;
using static AfterCloselidTemp.WinApi;

namespace Tests
{
    /// <summary>
    /// StatusManager on the laptop stand-in (stubs/laptop), whose state lasts for the whole run.
    /// </summary>
    public class StatusManagerTests
    {
        static uint Rotation()
        {
            DEVMODE dm = new DEVMODE();
            // A mode number of -1 asks for the current settings; dmDisplayOrientation takes the
            // EOrientation values 0 to 3.
            User_32.EnumDisplaySettings(null, -1, ref dm);
            return dm.dmDisplayOrientation;
        }

        static tagAR_STATE AutoRotation()
        {
            // Starts at AR_NOSENSOR, the value the lid-open check expects.
            tagAR_STATE state = tagAR_STATE.AR_NOSENSOR;
            User_32.GetAutoRotationState(ref state);
            return state;
        }

        [Fact]
        public void Closing_the_lid_goes_to_the_A_panel_in_pad_rotation_and_opening_it_comes_back()
        {
            StatusManager manager = new StatusManager(Dispatcher.CurrentDispatcher);

            manager.UpdateStatus(false, true, true);
            manager.AfterCloseLid(false);
            Assert.Equal(EDisplayState.SECOND_SCREEN_ONLY, User_32.GetStates());
            // 2 is DMDO_180, so a closed lid is expected to turn the display upside down.
            Assert.Equal(2u, Rotation());
            Assert.NotEqual(tagAR_STATE.AR_NOSENSOR, AutoRotation());

            manager.UpdateStatus(false, false, false);
            manager.AfterOpenLid(false, true);
            Assert.Equal(EDisplayState.PC_SCREEN_ONLY, User_32.GetStates());
            Assert.Equal(0u, Rotation());
            Assert.Equal(tagAR_STATE.AR_NOSENSOR, AutoRotation());
        }

        [Fact]
        public void Reflash_with_the_lid_closed_turns_the_sensor_on_and_restores_the_saved_auto_rotation()
        {
            StatusManager manager = new StatusManager(Dispatcher.CurrentDispatcher);
            manager.SetGSensorStatus(1);
            // do_window_plus_o is called only while the state is not AR_DISABLED, so the test
            // expects that one call to leave auto-rotation disabled.
            if (AutoRotation() != tagAR_STATE.AR_DISABLED)
            {
                TaichiStatusManager.GSensorKeyboardEventHelper.do_window_plus_o();
            }
            manager.SetGSensorStatus(0);
            manager.UpdateStatus(false, false, true);

            manager.ReflashGSensorStatus();

            Assert.Equal(tagAR_STATE.AR_ENABLED, AutoRotation());
        }

        [Fact]
        public void With_the_lid_closed_an_orientation_event_restores_the_saved_auto_rotation()
        {
            StatusManager manager = new StatusManager(Dispatcher.CurrentDispatcher);
            manager.UpdateStatus(false, true, true);
            manager.AfterCloseLid(true);
            if (AutoRotation() != tagAR_STATE.AR_DISABLED)
            {
                TaichiStatusManager.GSensorKeyboardEventHelper.do_window_plus_o();
            }

            // The event's effect is checked only after the dispatcher loop below has run, so work
            // queued on the test thread's dispatcher gets a chance to execute.
            manager.GSensorOrientationChangeEvent(1);
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer end = new DispatcherTimer { Interval = System.TimeSpan.FromSeconds(1) };
            // The timer stops itself and ends the frame after one second, which returns PushFrame.
            end.Tick += (sender, e) => { end.Stop(); frame.Continue = false; };
            end.Start();
            Dispatcher.PushFrame(frame);

            Assert.Equal(tagAR_STATE.AR_ENABLED, AutoRotation());
        }

        [Fact]
        public void With_the_lid_open_the_rotation_fix_turns_the_display_back_to_0()
        {
            StatusManager manager = new StatusManager(Dispatcher.CurrentDispatcher);
            manager.UpdateStatus(false, false, false);
            manager.AfterOpenLid(true, false);
            DEVMODE dm = new DEVMODE();
            User_32.EnumDisplaySettings(null, -1, ref dm);
            // Sets orientation 1 (DMDO_90) directly, so ChangeRotateStatus has a rotation to undo
            // back to 0.
            dm.dmDisplayOrientation = 1;
            User_32.ChangeDisplaySettings(ref dm, 0);

            manager.ChangeRotateStatus();

            Assert.Equal(0u, Rotation());
        }
    }
}
