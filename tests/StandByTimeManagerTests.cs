/*
 * Tests StandByTimeManager's reading of the active power scheme's standby timeouts through
 * powercfg, and checks that both ADB workers pass on long output intact. StartToRun works without
 * blocking: the first test waits on GotStandByTimeEvent, and the second counts powercfg calls
 * until they stop. PATH and POWERCFG_SCHEMES belong to the whole test process, so the second test
 * restores them in a finally block.
 */
extern alias AfterCloselid;

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AfterCloselid::AfterCloselidTemp;
using AfterCloselid::ValteLio;
using Xunit;

namespace Tests
{
    public class StandByTimeManagerTests
    {
        static void Powercfg(string arguments)
        {
            // Waiting for exit makes sure each timeout is stored before the manager queries it.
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
            // The timeouts are set in minutes and expected back in seconds: 15 becomes 900 (AC)
            // and 10 becomes 600 (DC).
            Powercfg("-change -standby-timeout-dc 10");
            StandByTimeManager manager = new StandByTimeManager();
            ManualResetEvent got = new ManualResetEvent(false);
            manager.GotStandByTimeEvent += () => got.Set();

            manager.StartToRun();

            // The event may be raised from another thread; the 20-second bound keeps a lost event
            // from hanging the run.
            Assert.True(got.WaitOne(20000));
            Assert.Equal(900, manager.ACStandByTime);
            Assert.Equal(600, manager.DCStandByTime);
        }

        [Fact]
        public void A_query_that_prints_nothing_is_run_again_at_most_ten_times()
        {
            // The active scheme is one that powercfg does not hold, so its query prints nothing;
            // a powercfg first on PATH counts the queries and hands them on.
            string folder = Programs.NewFolder();
            string path = Environment.GetEnvironmentVariable("PATH");
            string schemes = Environment.GetEnvironmentVariable("POWERCFG_SCHEMES");
            string runs = Path.Combine(folder, "runs");
            Directory.CreateDirectory(Path.Combine(folder, "schemes"));
            File.WriteAllText(Path.Combine(folder, "schemes", "active"), "11111111-2222-3333-4444-555555555555\n");
            // The wrapper logs one line per call. It then puts the original PATH back, so that
            // exec finds the next powercfg and not the wrapper itself.
            File.WriteAllText(Path.Combine(folder, "powercfg"), "#!/bin/sh\necho run >> \"" + runs + "\"\nPATH=\"" + path + "\" exec powercfg \"$@\"\n");
            Process.Start("chmod", "+x \"" + Path.Combine(folder, "powercfg") + "\"").WaitForExit();
            // Putting the folder first makes this wrapper the powercfg that gets found; ':' is the
            // Unix PATH separator.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            Environment.SetEnvironmentVariable("POWERCFG_SCHEMES", Path.Combine(folder, "schemes"));
            try
            {
                new StandByTimeManager().StartToRun();

                // Waits until no query has started for two seconds.
                int count = 0, before;
                // Samples the count every two seconds. It stops when two samples match, or at 100
                // in case the calls never settle.
                do
                {
                    before = count;
                    Thread.Sleep(2000);
                    count = File.Exists(runs) ? File.ReadAllLines(runs).Length : 0;
                }
                while (count != before && count < 100);
                // Eleven calls are one first query plus ten reruns.
                Assert.Equal(11, count);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("POWERCFG_SCHEMES", schemes);
            }
        }

        static string Run(ADBWorker worker, object commands)
        {
            string result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // Timeout is set before the run starts. The 60-second wait fails the test before a
            // null result can be trimmed.
            worker.Timeout = 10000;
            worker.SuccessCallback = output => { result = (string)output; done.Set(); };
            worker.RunWorkerAsync(commands);
            Assert.True(done.WaitOne(60000));
            // TrimEnd drops the trailing newline, so EndsWith can match the final line.
            return result.TrimEnd();
        }

        [Fact]
        public void The_workers_hand_on_a_long_output_to_its_last_line()
        {
            // seq 1 200000 prints 1,288,895 bytes, and "last" must still arrive on its own line
            // after them. ADBWorker takes one command string, ADBWorker2 an array of commands.
            Assert.EndsWith("\nlast", Run(new ADBWorker(), "seq 1 200000; echo last"));
            Assert.EndsWith("\nlast", Run(new ADBWorker2(), new[] { "seq 1 200000", "echo last" }));
        }
    }
}
