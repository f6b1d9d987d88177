/*
 * Runs a sequence of command lines, rather than one, through the hidden cmd.exe of ADBWorker. Each
 * string of the argument array is written to the shell in order and then exit, so all of them run
 * in one session and a cd in an earlier line applies to later ones. The combined stdout becomes
 * the result. Only OnDoWork differs from the base, and it also waits for the end of stderr.
 * Cancel, the callbacks, Timeout and completion handling all come from ADBWorker.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace ValteLio
{
    public class ADBWorker2 : ADBWorker
    {
        public ADBWorker2()
        {
            
        }
        protected override void OnDoWork(DoWorkEventArgs args)
        {
            // The argument must be a string array. A null argument passes the cast, and then only
            // exit is sent.
            string[] action = (string[])args.Argument;
            if (this.process_ != null)
            {
                try
                {
                    this.process_.Kill();
                    this.process_.Close();
                    this.process_ = null;
                }
                catch (Exception x)
                {
                }
            }
            this.process_ = new Process();
            this.process_.StartInfo.FileName = "cmd.exe";
            this.process_.StartInfo.UseShellExecute = false;
            this.process_.StartInfo.RedirectStandardInput = true;
            this.process_.StartInfo.RedirectStandardOutput = true;
            this.process_.StartInfo.RedirectStandardError = true;
            this.process_.StartInfo.CreateNoWindow = true;

            StringBuilder output = new StringBuilder();
            StringBuilder error = new StringBuilder();
            AutoResetEvent outputWaitHandle = new AutoResetEvent(false);
            AutoResetEvent errorWaitHandle = new AutoResetEvent(false);
            Action<object, DataReceivedEventArgs> OutputDataReceived = (x, e) =>
            {
                if (e.Data == null)
                {
                    // Unlike the base class, these handlers call Set with no guard; both
                    // end-of-stream events are awaited before finally closes the handles, unless
                    // the timeout runs out first.
                    outputWaitHandle.Set();
                }
                else
                {
                    output.AppendLine(e.Data);
                }
            };
            Action<object, DataReceivedEventArgs> ErrorDataReceived = (sender, e) =>
            {
                if (e.Data == null)
                {
                    errorWaitHandle.Set();
                }
                else
                {
                    error.AppendLine(e.Data);
                }
            };

            DataReceivedEventHandler outputHandler = new DataReceivedEventHandler(OutputDataReceived);
            DataReceivedEventHandler errorHandler = new DataReceivedEventHandler(ErrorDataReceived);
            this.process_.OutputDataReceived += outputHandler;
            this.process_.ErrorDataReceived += errorHandler;

            try
            {
                this.process_.Start();
                this.process_.StandardInput.AutoFlush = true;
                // All lines are queued before reading starts, and cmd reads them one at a time.
                // For example, {"cd C:\\tools", "dir"} lists C:\\tools.
                if (action != null)
                {
                    foreach (var item in action)
                    {
                        this.process_.StandardInput.WriteLine(item);
                    }
                }

                this.process_.BeginOutputReadLine();
                this.process_.BeginErrorReadLine();


                this.process_.StandardInput.WriteLine("exit");
                // With a finite Timeout, each of the three waits can use the full time, so Timeout
                // 2000 can block for up to 6 seconds.
                this.process_.WaitForExit(this.timeout_);
                outputWaitHandle.WaitOne(this.timeout_);
                // Waiting for the end of stderr as well keeps the error handler from calling Set
                // on a handle that finally has already closed, unless the timeout runs out.
                errorWaitHandle.WaitOne(this.timeout_);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.process_.ErrorDataReceived -= errorHandler;
                this.process_.OutputDataReceived -= outputHandler;
                // These handles are closed without null checks because both were created above and
                // nothing sets them to null before this point.
                outputWaitHandle.Close(); outputWaitHandle = null;
                errorWaitHandle.Close(); errorWaitHandle = null;
                if (this.process_ != null) { this.process_.Close(); this.process_ = null; }
            }
            // As in the base, this holds only after CancelAsync, and Result then stays unset.
            if (this.CancellationPending)
            {
                args.Cancel = true;
                return;
            }
            // The result is the stdout of every command line together, in the order the shell
            // printed it.
            args.Result = output.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void OnProgressChanged(ProgressChangedEventArgs e)
        {
            base.OnProgressChanged(e);
        }
    }
}
