using System;
using System.Windows.Threading;
using AfterCloselidTemp;
using TaichiStatusManager;
using static AfterCloselidTemp.WinApi;

namespace TaichiStatusManager.Example
{
    /// <summary>
    /// Closes the lid and opens it again through StatusManager, printing what the library reads
    /// of the display after each step.
    /// </summary>
    class Program
    {
        static void Main()
        {
            StatusManager manager = new StatusManager(Dispatcher.CurrentDispatcher);

            manager.UpdateStatus(false, true, true);
            manager.AfterCloseLid(false);
            Print("lid closed");

            manager.UpdateStatus(false, false, false);
            manager.AfterOpenLid(false, true);
            Print("lid open");
        }

        static void Print(string step)
        {
            DEVMODE dm = new DEVMODE();
            User_32.EnumDisplaySettings(null, -1, ref dm);
            tagAR_STATE autoRotation = tagAR_STATE.AR_NOSENSOR;
            User_32.GetAutoRotationState(ref autoRotation);
            Console.WriteLine("{0}: display {1}, rotation {2}, auto-rotation {3}", step, User_32.GetStates(), dm.dmDisplayOrientation, autoRotation);
        }
    }
}
