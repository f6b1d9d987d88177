extern alias AfterCloselid;

using System.Diagnostics;
using System.Threading;
using AfterCloselid::AfterCloselidTemp;
using Xunit;

namespace Tests
{
    public class StandByTimeManagerTests
    {
        static void Powercfg(string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo("powercfg", arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }

        [Fact]
        public void The_active_schemes_standby_times_come_in_seconds()
        {
            // The powercfg stand-in in stubs/bin, on PATH with its state in POWERCFG_SCHEMES.
            Powercfg("-change -standby-timeout-ac 15");
            Powercfg("-change -standby-timeout-dc 10");
            StandByTimeManager manager = new StandByTimeManager();
            ManualResetEvent got = new ManualResetEvent(false);
            manager.GotStandByTimeEvent += () => got.Set();

            manager.StartToRun();

            Assert.True(got.WaitOne(20000));
            Assert.Equal(900, manager.ACStandByTime);
            Assert.Equal(600, manager.DCStandByTime);
        }
    }
}
