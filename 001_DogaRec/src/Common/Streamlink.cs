/*
 * Runs a streamlink executable from a libs folder beside the running assembly, in one of three
 * ways: to record a stream URL to a file, to probe whether a URL offers streams, or with raw
 * options. A single Process field is shared. Execute and CanRec each dispose it and replace it
 * with a new one, and RecStop kills the tree of whatever process that field currently holds, so
 * stopping reaches only the latest launch. The async variants move the blocking call onto a
 * thread-pool task. Execute and CanRec log exceptions instead of throwing them.
 */
using DogaRec.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace DogaRec.Common {
    class Streamlink {
        /// <summary>
        /// Built once per instance from the executing assembly's folder. It is public and is read
        /// on every Execute and CanRec, so changing it redirects later launches.
        /// </summary>
        public string pathStreamlink = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\libs\streamlink\Streamlink.exe";
        Process process = new Process();
        public void GetVersion() {
            Execute("-v");
        }

        /// <summary>
        /// Completes only when streamlink exits, because Rec blocks on WaitForExit; awaiting it
        /// therefore waits for the whole recording, which RecStop can end.
        /// </summary>
        public async Task RecAsync(string streamUrl, string fileName) {
            await Task.Run(() => Rec(streamUrl, fileName));
        }

        public void Rec(string streamUrl, string fileName) {
            // Arguments are the quoted URL, the stream name best, -f to overwrite an existing
            // file, and -o with the quoted output path; for example, C:\a b.ts is passed as "C:\a
            // b.ts".
            string option = QuoteArgument(streamUrl) + " best -f -o " + QuoteArgument(fileName);
            Execute(option);
        }

        public async Task ExecuteAsync(string option) {
            await Task.Run(() => Execute(option));
        }

        public void Execute(string option) {
            if (!File.Exists(pathStreamlink)) {
                Console.WriteLine("streamlinkが見つかりませんでした。<Error:Execute>");
                return;
            }

            try {
                process.Dispose();
                process = new Process();
                process.StartInfo.CreateNoWindow = true;         //ウィンドウを開かない
                process.StartInfo.UseShellExecute = false;       //シェル機能を使用しない
                process.StartInfo.FileName = pathStreamlink;
                process.StartInfo.Arguments = option;
                process.EnableRaisingEvents = true;               //プロセスのイベントを有効にする

                //output redirect
                process.StartInfo.RedirectStandardError = true;
                // Only standard error is redirected. BeginErrorReadLine must come after Start; it
                // reads stderr line by line into outputDataReceived, so the pipe keeps draining
                // while WaitForExit blocks this thread.
                process.ErrorDataReceived += outputDataReceived;   //イベントハンドラの登録

                process.Start();
                process.BeginErrorReadLine();
                process.WaitForExit();
            } catch (Exception er) {
                ErrorLogs.Write(er, "DogaRec.Common.FfmpegController.Execute");
            }
        }

        private void outputDataReceived(object sender, DataReceivedEventArgs e) {
            // 受け取るデータがないときは return
            if (String.IsNullOrEmpty(e.Data)) {
                return;
            }

            try {
                Console.WriteLine(e.Data);
            } catch (Exception er) {
                ErrorLogs.Write(er, "DogaRec.Common.streamlink.outputDataReceived");
            }
        }

        public void RecStop() {
            //録画終了
            try {
                KillProcessTree(process);
            } catch (InvalidOperationException) {
                // No process was started, so there is nothing to end.
            }
        }

        private void KillProcessTree(Process process) {
            // taskkill is taken from the system folder. /T ends the process together with all of
            // its descendants, /F forces it, and the wait is capped at one second, so this can
            // return before the tree is gone.
            string taskkill = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "taskkill.exe");
            using (var tk = new Process()) {
                tk.StartInfo.FileName = taskkill;
                // This throws InvalidOperationException if no process was ever started, because Id
                // is only available for a started process; RecStop then ends nothing.
                tk.StartInfo.Arguments = string.Format("/PID {0} /T /F", process.Id);
                tk.StartInfo.CreateNoWindow = true;
                tk.StartInfo.UseShellExecute = false;
                tk.Start();

                //タスクキルの終了を待つ
                tk.WaitForExit(1000);
            }
        }

        public async Task<bool> CanRecAsync(string streamUrl) {
            return await Task.Run(() => CanRec(streamUrl));
        }

        /// <summary>
        /// Runs streamlink with only the URL, so it lists streams instead of recording. All of
        /// stdout is read before WaitForExit, so a full output pipe cannot stall the child.
        /// </summary>
        public bool CanRec(string streamUrl) {
            bool canRec = false;

            string option = QuoteArgument(streamUrl);
            if (!File.Exists(pathStreamlink)) {
                Console.WriteLine("streamlinkが見つかりませんでした。<Error:Execute>");
                return canRec;
            }

            try {
                //streamlink起動
                process.Dispose();
                process = new Process();
                process.StartInfo.CreateNoWindow = true;         //ウィンドウを開かない
                process.StartInfo.UseShellExecute = false;       //シェル機能を使用しない
                process.StartInfo.FileName = pathStreamlink;
                process.StartInfo.Arguments = option;
                process.EnableRaisingEvents = true;               //プロセスのイベントを有効にする
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();
                string result = process.StandardOutput.ReadToEnd();//標準出力の読み取り
                process.WaitForExit();

                // Output containing error: wins over Available streams:. Output with neither, a
                // missing executable or a caught exception all leave false.
                if (result.Contains("error:")) {
                    canRec = false;
                } else if (result.Contains("Available streams:")) {
                    canRec = true;
                }
            } catch (Exception er) {
                ErrorLogs.Write(er, "DogaRec.Common.FfmpegController.Execute");
            }

            return canRec;
        }

        /// <summary>
        /// Quotes one argument so that Windows command-line parsing gives back the exact string; a
        /// null value becomes "".
        /// </summary>
        private static string QuoteArgument(string value) {
            if (value == null) {
                value = "";
            }
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value) {
                if (ch == '\\') {
                    backslashes++;
                    continue;
                }
                if (ch == '"') {
                    // Before a quote, each pending backslash is doubled and one more escapes the
                    // quote itself: a\"b is emitted as a\\\"b.
                    quoted.Append('\\', backslashes * 2 + 1);
                } else {
                    quoted.Append('\\', backslashes);
                }
                backslashes = 0;
                quoted.Append(ch);
            }
            // Trailing backslashes are doubled so the closing quote stays a delimiter: C:\dir\
            // becomes "C:\dir\\".
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }
    }
}
