/*
 * Reads the active power scheme's standby idle timeouts and raises GotStandByTimeEvent once a
 * reply has been parsed. StartToRun asks powrprof for the active scheme GUID and stores its text
 * form. It then hands a powercfg query for that scheme's SUB_SLEEP STANDBYIDLE setting to an
 * ADBWorker, whose success callback GetStandByTimeResult parses the AC and DC lines. Retries on
 * bad replies all share one counter, capped at ten. Getactivescheme offers a second route that
 * picks the GUID out of command text.
 */
using ValteLio;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Threading;


namespace AfterCloselidTemp
{
    public class StandByTimeManager
    {
        // 概要:
        //     向系统请求当前的活动电源方案。
        //
        // 参数:
        //   UserRootPowerKey:
        //     保留，必须为 NULL。
        //
        //   ActivePolicyGuid:
        //     接收一个指向包含当前活动的电源方案的 GUID 的内存块的指针。
        //
        // 返回结果:
        //     如果该函数成功，则返回 ERROR_SUCCESS,否则返回 Win32 错误代码。
        [DllImport("powrprof.dll")]
        public static extern uint PowerGetActiveScheme(IntPtr UserRootPowerKey, ref IntPtr ActivePolicyGuid);
        /// <summary>
        /// Raised from GetStandByTimeResult with no arguments; subscribers read ACStandByTime and
        /// DCStandByTime afterwards, and MainWindow divides them by 60 before passing them back to
        /// powercfg.
        /// </summary>
        public event GotStandByTimeHandler GotStandByTimeEvent;
        /// <summary>
        /// Marker searched for in Getactivescheme; the 36 characters after it are taken as the
        /// GUID, the length of the hyphenated form Guid.ToString produces.
        /// </summary>
        private string keyWord = "GUID: ";
        /// <summary>
        /// Both timeouts hold the numbers read from powercfg output unconverted; they stay 0 until
        /// a matching line is parsed, and a matching line that fails to parse sets 900.
        /// </summary>
        private int _dcStandByTime;
        private int _acStandByTime;

        private string _activeSchemeGuid;
        // Properties
        public int DCStandByTime
        {
            get { return this._dcStandByTime; }
        }
        public int ACStandByTime
        {
            get
            {
                return this._acStandByTime;
            }
        }
        // Methods
        public void StartToRun()
        {
            this.StartToGetCurrentPower();
        }

        private void StartToGetCurrentPower()
        {
            IntPtr activePolicyGuid = IntPtr.Zero;
            // The return code is not checked; the memory written to activePolicyGuid holds the
            // scheme GUID.
            PowerGetActiveScheme(IntPtr.Zero, ref activePolicyGuid);

            // The GUID is copied out of the returned buffer before the buffer is freed, so nothing
            // reads released memory.
            Guid activeScheme = (Guid)Marshal.PtrToStructure(activePolicyGuid, typeof(Guid));
            Marshal.FreeHGlobal(activePolicyGuid);

            // Guid.ToString gives the 36-character hyphenated text, which is spliced straight into
            // the powercfg command.
            this._activeSchemeGuid = activeScheme.ToString();
            StartToGetStandByTime();
        }
        private int getactiveschemeRepeatCount = 0;

        private void Getactivescheme(object result)
        {
            try
            {

                var results = (string)result;
                // For output containing "GUID: " followed by a GUID, pos points at the marker and
                // Substring skips its 6 characters. Fewer than 36 characters left throws and
                // reaches the catch. No marker at all restarts from the API read without touching
                // the counter.
                int pos = results.IndexOf(this.keyWord);
                if (pos >= 0)
                {
                    this._activeSchemeGuid = results.Substring(pos + this.keyWord.Length, 36);
                    getactiveschemeRepeatCount = 0;
                    this.StartToGetStandByTime();
                    return;
                }
                this.StartToGetCurrentPower();
            }
            catch
            {
                // At most 10 retries after exceptions; this counter is shared with
                // GetStandByTimeResult and reset only on a successful parse here.
                if (getactiveschemeRepeatCount < 10)
                {
                    this.getactiveschemeRepeatCount++;
                    this.StartToGetCurrentPower();
                }
            }
        }
        private void StartToGetStandByTime()
        {
            ADBWorker adbWorker = new ADBWorker();
            adbWorker.SuccessCallback = GetStandByTimeResult;
            adbWorker.Timeout = 10000;
            adbWorker.WorkerSupportsCancellation = true;
            // For scheme text g the worker receives "powercfg -q g SUB_SLEEP STANDBYIDLE" with a
            // 10000 timeout; only a success callback is assigned here.
            string cmd = "powercfg -q " + _activeSchemeGuid + " SUB_SLEEP STANDBYIDLE";
            adbWorker.RunWorkerAsync(cmd);
        }
        private void GetStandByTimeResult(object result)
        {
            try
            {
                // Normalising Environment.NewLine to '\r' lets one Split handle both CRLF and bare
                // CR endings; empty pieces from consecutive breaks are skipped below.
                result = ((string)result).Replace(Environment.NewLine, "\r");
                string[] lines = ((string)result).Split('\r');
                if (lines.Length >= 2)
                {
                    foreach (string line in lines)
                    {
                        if (!string.IsNullOrEmpty(line))
                        {
                            // A line is classified by substring, and "AC" is tested before "DC",
                            // so a line holding both counts as AC. The value is the text between
                            // the first and second colon, read by Int32Converter, which accepts a
                            // 0x prefix: ": 0x00000384" gives 900.
                            if (line.Contains("AC"))
                            {
                                try
                                {
                                    string[] parts = line.Split(':');
                                    this._acStandByTime = (int)new Int32Converter().ConvertFromString(parts[1].Trim());
                                }
                                catch
                                {
                                    this._acStandByTime = 900;
                                }
                            }
                            else if (line.Contains("DC"))
                            {
                                try
                                {
                                    string[] parts = line.Split(':');
                                    this._dcStandByTime = (int)new Int32Converter().ConvertFromString(parts[1].Trim());
                                }
                                catch
                                {
                                    this._dcStandByTime = 900;
                                }
                            }
                        }
                    }
                    // Raised whenever the reply has two or more lines, even if no AC or DC line
                    // matched, in which case the previous values (initially 0) are reported.
                    if (GotStandByTimeEvent != null)
                    {
                        GotStandByTimeEvent();
                    }
                    return;
                }
                // Fewer than two lines retries at once, counted against the same limit as the
                // failures below.
                if (getactiveschemeRepeatCount < 10)
                {
                    this.getactiveschemeRepeatCount++;
                    this.StartToGetStandByTime();
                }
            }
            catch
            {
                if (getactiveschemeRepeatCount < 10)
                {
                    this.getactiveschemeRepeatCount++;
                    this.StartToGetStandByTime();
                }
            }
        }

        public delegate void GotStandByTimeHandler();
    }
}
