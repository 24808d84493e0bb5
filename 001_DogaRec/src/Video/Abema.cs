/*
 * Records ABEMA URLs by running streamlink as a hidden child process. GetVideoInfos checks with
 * Streamlink.CanRecAsync that the URL can be recorded. It then builds one VideoInfos, taking the
 * title and thumbnail from the page's Open Graph meta tags, or keeping "ABEMA" and no thumbnail.
 * Download builds the output path and arguments. RecProcessStart then runs streamlink and blocks
 * until it exits, raising DownloadprogressChanged with -1 for each output line and with 100 once
 * it ends. StopDownload kills the process tree, which ends that wait. The single Process and
 * videoinfos fields tie an instance to one recording.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using HtmlAgilityPack;
using VideoDownloader;
using DogaRec.Common;
using DogaRec.Share;

namespace DogaRec.Video
{
    /// <summary>
    /// ABEMA の放送・番組を streamlink で録画する (Ag と同じ流れ)。
    /// 経過は DownloadprogressChanged で知らせる。1つのインスタンスが1つの録画プロセスを受け持つ
    /// </summary>
    class Abema
    {
        /// <summary>
        /// Set by Download and passed back in every progress event.
        /// </summary>
        private VideoInfos videoinfos = new VideoInfos();
        private string PathFileDirectory = "";                              //録画ファイルの保存ディレクトリパス
        /// <summary>
        /// StopDownload acts on whichever process this object last started. Before any start,
        /// HasExited throws because no process is attached, and StopDownload only logs that.
        /// </summary>
        private Process RecProcess = new Process();

        //event
        public delegate void DownloadprogressEventHandler(VideoInfos videoinfos, string allinfo, string taskname, double progress, string maxSize, string downloadedSize, string eta, string saveDirectory);
        public event DownloadprogressEventHandler DownloadprogressChanged;

        //ABEMA 動画情報取得
        public async Task<List<VideoInfos>> GetVideoInfosTaskAsync(string url)
        {
            // Task.Run unwraps the inner Task, so awaiting it gives the list itself.
            return await Task.Run(() => GetVideoInfos(url));
        }

        /// <summary>
        /// streamlink が録画できるURLなら1件、できなければ空のリストを返す。
        /// タイトルとサムネイルはページの og:title / og:image から取る
        /// </summary>
        public async Task<List<VideoInfos>> GetVideoInfos(string url)
        {
            List<VideoInfos> videoinfosList = new List<VideoInfos>();

            Streamlink streamlink = new Streamlink();
            // A URL streamlink cannot record gives an empty list, not null.
            if (!await streamlink.CanRecAsync(url))
            {
                return videoinfosList;
            }

            VideoInfos info = new VideoInfos();
            info.VideoUrl = url;
            info.Extractor = "ABEMA";
            info.Title = "ABEMA";
            // URLの最後の部分 (チャンネル名・エピソードID) をIDにする
            info.Id = new Uri(url).Segments[new Uri(url).Segments.Length - 1].Trim('/');
            info.Duration = "不明";
            // Marked as filled even when the page fetch below fails and the title stays "ABEMA".
            info.isInfosFilled = true;

            try
            {
                HttpClient client = new HttpClient();
                var doc = new HtmlDocument();
                doc.LoadHtml(await client.GetStringAsync(url));
                var title = doc.DocumentNode.SelectSingleNode("//meta[@property='og:title']");
                if (title != null)
                {
                    // DeEntitize turns entities such as &amp; into characters. The attribute's
                    // fallback is the current title.
                    info.Title = HtmlEntity.DeEntitize(title.GetAttributeValue("content", info.Title));
                }
                var image = doc.DocumentNode.SelectSingleNode("//meta[@property='og:image']");
                if (image != null)
                {
                    info.Thumbnail = image.GetAttributeValue("content", "");
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Abema.GetVideoInfos", url);
            }

            videoinfosList.Add(info);
            return videoinfosList;
        }

        //ABEMA ダウンロード
        public async void DownloadTaskAsync(VideoInfos videoinfos, string pathDownload, string metaOption = "")
        {
            // The caller cannot await this. It learns that recording ended only through
            // DownloadprogressChanged.
            await Task.Run(() => Download(videoinfos, pathDownload, metaOption));
        }

        /// <summary>
        /// streamlink はメタデータのオプションを取らないので metaOption は使わない
        /// </summary>
        public void Download(VideoInfos videoinfos, string pathDownload, string metaOption = "")
        {
            this.videoinfos = videoinfos;
            try
            {
                //録画ファイルの出力先フルパス
                string filename = SpecialChars.EscapeTitleString(videoinfos.Title).Replace("　", "").Replace(" ", "");
                // Keeps at most 49 characters, so a 60-character title is cut to its first 49.
                if (filename.Length >= 50)
                {
                    filename = filename.Substring(0, 49);
                }
                // The extension is always .mp4, and the name is joined to the folder with a
                // backslash.
                string outputFileFullPath = pathDownload + "\\" + filename + ".mp4";

                // Passes the quoted URL, the "best" stream, -f to overwrite an existing file, and
                // -o with the quoted output path.
                string option = "\"" + videoinfos.VideoUrl + "\" best -f -o \"" + outputFileFullPath + "\"";

                PathFileDirectory = pathDownload;

                //保存先ディレクトリがなければ作成
                Directory.CreateDirectory(Path.GetDirectoryName(outputFileFullPath));

                RecProcessStart(option);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Abema.Download", null);
            }
        }

        private void RecProcessStart(string option)
        {
            Streamlink streamlink = new Streamlink();

            //streamlink存在チェック
            if (!File.Exists(streamlink.pathStreamlink))
            {
                return;
            }

            try
            {
                RecProcess.StartInfo.CreateNoWindow = true;
                RecProcess.StartInfo.UseShellExecute = false;
                RecProcess.StartInfo.RedirectStandardOutput = true;
                RecProcess.StartInfo.RedirectStandardError = true;
                RecProcess.EnableRaisingEvents = true;
                RecProcess.OutputDataReceived += RecProcessOutputDataReceived;
                RecProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                RecProcess.StartInfo.FileName = streamlink.pathStreamlink;
                RecProcess.StartInfo.Arguments = option;
                RecProcess.Start();
                // Error output is read but has no handler, so only standard output lines raise
                // progress.
                RecProcess.BeginOutputReadLine();
                RecProcess.BeginErrorReadLine();
                // Blocks this thread, which is the Task.Run thread when called through
                // DownloadTaskAsync, until streamlink finishes or is killed.
                RecProcess.WaitForExit();

                //停止・完了のどちらも 100% として終了
                DownloadprogressChanged?.Invoke(videoinfos, "finished", "finished", 100, "", "", "", PathFileDirectory);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Abema.RecProcessStart", null);
            }
        }

        private void RecProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Each non-empty line raises one event. A null Data marks the end of the stream and is
            // skipped.
            if (!String.IsNullOrEmpty(e.Data))
            {
                // 出力は解析しない: 経過不明 (-1) として知らせる
                DownloadprogressChanged?.Invoke(videoinfos, "download", "download", -1, "", "", "", PathFileDirectory);
            }
        }

        //録画終了処理
        public void StopDownload()
        {
            try
            {
                if (RecProcess != null && !RecProcess.HasExited)
                {
                    // streamlink が起動した子プロセスごと終了する
                    string taskkillPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "taskkill.exe");
                    using (Process killer = new Process())
                    {
                        killer.StartInfo.FileName = taskkillPath;
                        // /T takes in the child processes and /F forces them to end. The wait
                        // gives up after one second, and the result is not checked.
                        killer.StartInfo.Arguments = string.Format("/PID {0} /T /F", RecProcess.Id);
                        killer.StartInfo.CreateNoWindow = true;
                        killer.StartInfo.UseShellExecute = false;
                        killer.Start();
                        killer.WaitForExit(1000);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Abema.StopDownload", null);
            }
        }
    }
}
