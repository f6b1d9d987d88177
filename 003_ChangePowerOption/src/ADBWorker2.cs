/*
 * Runs several command lines in one hidden cmd.exe session on a background thread, reusing the
 * callbacks, Cancel and completion routing inherited from ADBWorker. The argument is a string
 * array; each element is written as its own input line, followed by "exit", so later lines run in
 * the state left by earlier ones. Stdout lines are collected until the process exits and both
 * stdout and stderr have reported end of stream, and the stdout text becomes the result.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace ChangePowerOption
{
    public class ADBWorker2 : ADBWorker
    {
        public ADBWorker2()
        {
        }

        //ターミナルコマンド実行
        protected override void OnDoWork(DoWorkEventArgs args)
        {
            // A null array is allowed: then only "exit" is written, and the result is just what
            // cmd.exe prints on its own.
            string[] commands = (string[])args.Argument;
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

            AutoResetEvent outputWaitHandle = new AutoResetEvent(false);
            AutoResetEvent errorWaitHandle = new AutoResetEvent(false);

            Action<object, DataReceivedEventArgs> outputAction = (sender, e) =>
            {
                if (e.Data == null)
                {
                    outputWaitHandle.Set();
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
                    errorWaitHandle.Set();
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
                if (commands != null)
                {
                    //入力
                    foreach (var command in commands)
                    {
                        // Output produced before BeginOutputReadLine is held in the pipe and read
                        // once reading starts.
                        process_.StandardInput.WriteLine(command);
                    }
                }
                process_.BeginOutputReadLine();
                process_.BeginErrorReadLine();


                //終了させるためのexit
                process_.StandardInput.WriteLine("exit");
                //パイプからの出力が受け取れなかったので以下のようにした

                process_.WaitForExit(timeout_);
                outputWaitHandle.WaitOne(timeout_);
                // Unlike ADBWorker, this also waits for stderr to end, so a slow error stream can
                // add up to another timeout_ to the run.
                errorWaitHandle.WaitOne(timeout_);
            }

            catch (Exception ex)
            {
                // Rethrown so that BackgroundWorker records it in e.Error, which the inherited
                // OnRunWorkerCompleted sends to OutputCallBack.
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

            // Cancellation is checked only after cleanup, so a cancelled run still waits for the
            // process and both streams first.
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

        protected override void OnProgressChanged(ProgressChangedEventArgs e)
        {
            base.OnProgressChanged(e);
        }
    }
}
