/*
 * On startup, reads the active power scheme, then lists the schemes, sets the SUB_BUTTONS
 * LIDACTION index on each for both AC and DC, restores the original active scheme and closes the
 * window. The two reads run asynchronously through ADBWorker, and each success callback starts the
 * next step, so the order is fixed: Start, Getactivescheme, StartToGetList, GetListResult. Failed
 * or unparsable reads are retried up to ten extra times per step. The writes run synchronously
 * through RunProcess inside the completion callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ChangePowerOption
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        private string _activeScheme;
        /// <summary>
        /// Marker in powercfg output that directly precedes each 36-character scheme GUID.
        /// </summary>
        private string keyWord = "GUID: ";
        /// <summary>
        /// These count the retries of Start and of StartToGetList respectively; they are never
        /// reset, so each step runs at most 11 times.
        /// </summary>
        private int repeatCount = 0;
        private int listRepeatCount = 0;
        public MainWindow()
        {
            InitializeComponent();
            Start();

        }

        private void Start()
        {
            var adbWorker = new ADBWorker();

            adbWorker.SuccessCallback = Getactivescheme;
            adbWorker.Timeout = 10 * 1000;
            adbWorker.WorkerSupportsCancellation = true;
            var command = "powercfg -getactivescheme";
            adbWorker.RunWorkerAsync(command);

        }

        private void Getactivescheme(object result)
        {
            try
            {
                var res = (string)result;
                var markerIndex = res.IndexOf(keyWord);
                if (markerIndex >= 0)
                {
                    // 36 is the length of a GUID in the xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx form;
                    // if fewer characters follow the marker, Substring throws and the catch below
                    // retries.
                    _activeScheme = res.Substring(markerIndex + keyWord.Length, 36);
                    StartToGetList();
                }
                else
                {
                    if (repeatCount < 10)
                    {
                        repeatCount++;
                        // After the tenth retry nothing more happens and the window stays open.
                        Start();
                    }
                }
            }
            catch
            {
                if (repeatCount < 10)
                {
                    repeatCount++;
                    Start();
                }
            }

        }
        private void StartToGetList()
        {
            var adbWorker = new ADBWorker();
            adbWorker.SuccessCallback = GetListResult;

            //listコマンド実行
            adbWorker.Timeout = 10 * 1000;
            adbWorker.WorkerSupportsCancellation = true;
            var command = "powercfg -list";
            adbWorker.RunWorkerAsync(command);
        }

        //ターミナル出力結果の確認
        private void GetListResult(object result)
        {
            try
            {
                var res = (string)result;
                if (res.IndexOf(keyWord) > 0)
                {
                    //guidを複数取得する
                    //↓のそのリストを使ってguidごとに設定を行う

                    List<string> guidList = GetGuidList(res);

                    // SetLidAction makes each scheme active in turn, so the scheme read at startup
                    // has to be made active again afterwards.
                    foreach (var guid in guidList)
                    {
                        SetLidAction(guid);
                    }

                    //アクティブスキーム設定
                    RunProcess("powercfg", " -setactive " + _activeScheme);
                    // Close works here because the completion callback runs on the WPF UI thread
                    // that called RunWorkerAsync and owns the window.
                    Close();

                }
                else
                {
                    if (listRepeatCount < 10)
                    {
                        listRepeatCount++;
                        StartToGetList();
                    }
                }
            }
            catch
            {
                if (listRepeatCount < 10)
                {
                    listRepeatCount++;
                    StartToGetList();
                }
            }

        }
        //guidを取得するメソッド
        private List<string> GetGuidList(string outputStr)
        {
            int markerIndex = outputStr.IndexOf(keyWord);
            List<string> guidList = new List<string>();
            while (markerIndex > 0)
            {
                string guid = outputStr.Substring(markerIndex + keyWord.Length, 36);
                guidList.Add(guid);
                // Searching from markerIndex + 1 finds the next marker; for output with three
                // schemes the loop adds three GUIDs and ends when IndexOf returns -1. A marker too
                // close to the end makes Substring throw, which GetListResult catches and retries.
                markerIndex = outputStr.IndexOf(keyWord, markerIndex + 1);
            }

            return guidList;
        }

        //設定
        private void SetLidAction(string guid)
        {
            // Both the given scheme and SCHEME_BALANCED get the value for dc and ac power, then
            // the given scheme is made active.
            RunProcess("powercfg", " -setdcvalueindex " + guid + " SUB_BUTTONS LIDACTION 000");
            RunProcess("powercfg", " -setacvalueindex " + guid + " SUB_BUTTONS LIDACTION 000");
            RunProcess("powercfg", " -setdcvalueindex SCHEME_BALANCED SUB_BUTTONS LIDACTION 000");
            RunProcess("powercfg", " -setacvalueindex SCHEME_BALANCED SUB_BUTTONS LIDACTION 000");
            RunProcess("powercfg", " -setactive " + guid);
        }

        //引数分のコマンドを実行するメソッド
        private void RunProcess(string fileName, string arguments)
        {
            try
            {
                var process = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = fileName,
                        Arguments = arguments,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    }
                };
                // Runs powercfg directly, not through cmd.exe; any failure is swallowed, so a
                // failed command just moves on to the next one.
                process.Start();
                // Each command ends before the next starts, so the final setactive comes last.
                process.WaitForExit();
                process.Dispose();
            }
            catch (Exception) { }

        }
    }
}
