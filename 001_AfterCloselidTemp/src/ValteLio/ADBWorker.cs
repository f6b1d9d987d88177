/*
 * Runs one command line through a hidden cmd.exe on a BackgroundWorker thread and hands its
 * standard output back as the work result. OnDoWork starts the shell and feeds it the command and
 * then exit. It gathers stdout and stderr lines through asynchronous read handlers, and waits up
 * to Timeout for the shell to exit and its output to end. The live process is kept in process_ so
 * Cancel can kill it, and OnRunWorkerCompleted then passes the result or a message to one of two
 * callbacks.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace ValteLio
{
    public class ADBWorker : BackgroundWorker
    {
        /// <summary>
        /// The current cmd.exe child. OnDoWork replaces it and sets it to null when done, and
        /// Cancel kills it from another thread.
        /// </summary>
        protected Process process_;
        /// <summary>
        /// Milliseconds given to WaitForExit and to the end-of-output wait in turn. The default -1
        /// waits without limit. With Timeout 5000 a stuck command can hold the worker for up to 10
        /// seconds, and then only the output received so far is returned.
        /// </summary>
        protected int timeout_ = -1;
        private int waitTime_ = 0;
        protected Action<object> successCallback_;
        protected Action<string> outputCallback_;
        public int Timeout { get { return this.timeout_; } set { this.timeout_ = value; } }
        public int WaitTime { get { return this.waitTime_; } set { this.waitTime_ = value; } }
        public Action<object> SuccessCallback { get { return this.successCallback_; } set { this.successCallback_ = value; } }
        /// <summary>
        /// Acts only while the worker is running and a process exists, and Kill makes the waits in
        /// OnDoWork return early. Exceptions from Kill or Close, such as when the process has
        /// already exited, are swallowed. CancelAsync is not called here, so the run counts as
        /// cancelled only if the caller also requests that.
        /// </summary>
        public void Cancel()
        {
            /* Cancel the running action */
            if (this.IsBusy && this.process_ != null)
            {
                try
                {
                    this.process_.Kill();
                    this.process_.Close();
                }
                catch (Exception x)
                {
                }
            }
        }

        public Action<string> OutputCallBack { get { return this.outputCallback_; } set { this.outputCallback_ = value; } }
            
        /// <summary>
        /// The argument must be the command string. Any exception here, including a failed cast, is
        /// caught by BackgroundWorker and reaches OnRunWorkerCompleted as e.Error.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs args)
        {
            string action = (string)args.Argument;
            // A process left over from an earlier run is killed before the field is replaced.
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
                // Null Data is the end-of-stream signal sent once cmd.exe closes stdout, and it
                // releases the wait after WaitForExit.
                if (e.Data == null)
                {
                    try
                    {
                        if (outputWaitHandle != null)
                        { outputWaitHandle.Set(); }
                    }
                    catch { }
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
                    try
                    {
                        if (errorWaitHandle != null)
                        { errorWaitHandle.Set(); }
                    }
                    catch { }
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
                // AutoFlush sends the command to cmd.exe at once. Output written before
                // BeginOutputReadLine stays in the pipe and is read afterwards.
                this.process_.StandardInput.WriteLine(action);
            
                this.process_.BeginOutputReadLine();
                this.process_.BeginErrorReadLine();
           
            
                // exit ends the shell after the command, which closes its streams so that
                // WaitForExit and the end-of-stream event can complete.
                this.process_.StandardInput.WriteLine("exit");
                this.process_.WaitForExit(this.timeout_);
                // Waiting for the null line makes sure the last stdout lines are appended before
                // output is read. Only stdout is awaited here.
                outputWaitHandle.WaitOne(this.timeout_);
            }
            catch (Exception ex) 
            {
                throw ex;
            }
            finally
            {
                // Handlers are detached and handles closed before the process is released.
                // process_ is set to null, so a later Cancel finds no process.
                this.process_.ErrorDataReceived -= errorHandler;
                this.process_.OutputDataReceived -= outputHandler;
                if (outputWaitHandle != null){ outputWaitHandle.Close(); outputWaitHandle = null;}
                if (errorWaitHandle != null){ errorWaitHandle.Close();   errorWaitHandle = null;}
                if (this.process_ != null){ this.process_.Close(); this.process_=null;}
            }
            // This is true only when CancelAsync was requested, and Result then stays unset.
            if (this.CancellationPending)
            {
                args.Cancel = true;
                return;
            }
            // Only stdout lines, each ending in a newline, make up the result; stderr text is left
            // out.
            args.Result = output.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// base is not called, so RunWorkerCompleted subscribers are not raised. Errors and
        /// cancellation go to OutputCallBack and success goes to SuccessCallback, each only if it
        /// is set.
        /// </summary>
        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (this.OutputCallBack != null) { this.OutputCallBack(e.Error.Message); }
            }
            else if (e.Cancelled)
            {
                if (this.OutputCallBack != null) { this.OutputCallBack("Action canceled"); }
            }
            else if (this.SuccessCallback != null)
            {
                this.SuccessCallback(e.Result);
            }
        }

        protected override void OnProgressChanged(ProgressChangedEventArgs e)
        {
            base.OnProgressChanged(e);
        }
    }
}
