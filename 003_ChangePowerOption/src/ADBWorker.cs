/*
 * Runs a text command through a hidden cmd.exe on a BackgroundWorker thread and returns its
 * captured standard output through callbacks. OnDoWork writes the command and then "exit" to
 * cmd.exe's input, and collects output lines asynchronously until the process has exited and the
 * output stream has signalled its end. The process_ field is shared with Cancel, which can kill
 * the process from the caller's thread while OnDoWork waits. OnRunWorkerCompleted sends the
 * outcome to OutputCallBack or SuccessCallback.
 */
using System;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;

namespace ChangePowerOption
{
    public class ADBWorker : BackgroundWorker
    {
        /// <summary>
        /// Milliseconds passed to both WaitForExit and WaitOne in OnDoWork; the default -1 makes
        /// both waits unbounded.
        /// </summary>
        protected int timeout_ = -1;

        /// <summary>
        /// Written by OnDoWork on the worker thread and read by Cancel from another thread; it is
        /// null between runs.
        /// </summary>
        protected Process process_;
        private int waitTime_;
        public int Timeout { get { return timeout_; } set { timeout_ = value; } }
        public int WaitTime { get { return waitTime_; } set { waitTime_ = value; } }
        /// <summary>
        /// Receives args.Result, the captured stdout text, when the work ends without an error or a
        /// cancellation.
        /// </summary>
        protected Action<object> successCallback_;
        public Action<object> SuccessCallback { get { return successCallback_; } set { successCallback_ = value; } }


        /// <summary>
        /// Killing cmd.exe lets the pending WaitForExit in OnDoWork return early; exceptions, such
        /// as one from a process that has already exited, are swallowed. CancellationPending is not
        /// set here.
        /// </summary>
        public void Cancel()
        {
            if (IsBusy && process_ != null)
            {
                try
                {
                    process_.Kill();
                    process_.Close();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Receives e.Error.Message when OnDoWork threw, or the text "Action canceled" when the run
        /// was cancelled.
        /// </summary>
        protected Action<string> outputCallback_;
        public Action<string> OutputCallBack { get { return outputCallback_; } set { outputCallback_ = value; } }

        //ターミナルコマンド実行
        protected override void OnDoWork(DoWorkEventArgs args)
        {
            string command = (string)args.Argument;
            if (process_ != null)
            {
                try
                {
                    process_.Kill();
                    process_.Close();
                    process_ = null;
                }
                catch (Exception) { }
            }

            process_ = new Process();
            process_.StartInfo.FileName = "cmd.exe";
            process_.StartInfo.UseShellExecute = false;
            process_.StartInfo.RedirectStandardInput = true;
            process_.StartInfo.RedirectStandardOutput = true;
            process_.StartInfo.RedirectStandardError = true;
            process_.StartInfo.CreateNoWindow = true;

            StringBuilder output = new StringBuilder();
            StringBuilder error = new StringBuilder();

            // Each handle is set when its stream delivers a null line, which is how the async
            // reader reports the end of the stream.
            AutoResetEvent outputWaitHandle = new AutoResetEvent(false);
            AutoResetEvent errorWaitHandle = new AutoResetEvent(false);

            Action<object, DataReceivedEventArgs> outputAction = (sender, e) =>
            {
                if (e.Data == null)
                {
                    outputWaitHandle?.Set();
                }
                else
                {
                    output.AppendLine(e.Data);
                }
            };

            Action<object, DataReceivedEventArgs> errorAction = (sender, e) =>
            {
                if (e.Data == null)
                {
                    errorWaitHandle?.Set();
                }
                else
                {
                    error.AppendLine(e.Data);
                }
            };

            DataReceivedEventHandler outputHandler = new DataReceivedEventHandler(outputAction);
            DataReceivedEventHandler errorHandler = new DataReceivedEventHandler(errorAction);
            process_.OutputDataReceived += outputHandler;
            process_.ErrorDataReceived += errorHandler;

            try
            {
                process_.Start();

                //後から入力を行うことも出来るように開いたままにする
                process_.StandardInput.AutoFlush = true;
                process_.StandardInput.WriteLine(command);
                process_.BeginOutputReadLine();
                process_.BeginErrorReadLine();

                //終了させるためのexit
                process_.StandardInput.WriteLine("exit");
                //パイプからの出力が受け取れなかったので以下のようにした

                process_.WaitForExit(timeout_);
                // WaitForExit with a timeout can return before the async handlers have delivered
                // every line, so waiting for the end-of-stream signal ensures the output is
                // complete before it is read below.
                outputWaitHandle.WaitOne(timeout_);
            }

            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                process_.ErrorDataReceived -= errorHandler;
                process_.OutputDataReceived -= outputHandler;
                outputWaitHandle.Close();
                outputWaitHandle = null;
                errorWaitHandle.Close();
                errorWaitHandle = null;

                if (process_ != null)
                {
                    process_.Close();
                    process_ = null;
                }
            }

            // This is true only if the caller used CancelAsync; args.Result is then left unset.
            if (CancellationPending)
            {
                args.Cancel = true;
                return;
            }

            args.Result = output.ToString();
        }



        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// base is not called, so RunWorkerCompleted event subscribers are not raised; outcomes
        /// reach only the two callbacks.
        /// </summary>
        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                OutputCallBack?.Invoke(e.Error.Message);
            }
            else if (e.Cancelled)
            {
                //キャンセル処理
                OutputCallBack?.Invoke("Action canceled");
            }
            else
            {
                successCallback_?.Invoke(e.Result);
            }
        }

        protected override void OnProgressChanged(ProgressChangedEventArgs e)
        {
            base.OnProgressChanged(e);
        }
    }
}
