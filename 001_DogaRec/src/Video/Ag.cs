/*
 * Records the A＆G stream by running the streamlink executable as a child process and reports
 * progress through the DownloadprogressChanged event. GetVideoInfos resolves the stream URL,
 * preferring the agHls entry of a JSON map fetched from UrlListUrl and falling back to
 * agStreamUrlHls. It returns one entry when the stream can be recorded. Download stores the chosen
 * VideoInfos and save directory in fields, builds the output path and arguments, and blocks in
 * RecProcessStart until the process exits. StopDownload sets isRecordCanceled and kills the
 * process tree, which lets the waiting RecProcessStart return and raise its final event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.NetworkInformation;


using HtmlAgilityPack;

using System.Net.Http;

using System.IO;

using System.Windows;
using VideoDownloader;
using DogaRec.Common;
using DogaRec.Share;

using System.Diagnostics;

namespace DogaRec.Video

{
    class Ag
    {
        //設定
        private VideoInfos videoinfos = new VideoInfos();                   //動画ダウンロード情報格納
        private string title = "";
        bool isVideoInfos = false;
        private string PathFileDirectory = "";                              //録画ファイルの保存ディレクトリパス
        /// <summary>
        /// A single Process object serves the instance's one recording and is disposed when it
        /// ends.
        /// </summary>
        private Process RecProcess = new Process();

        // Urllist.phpから取得する場合のhome url
        public static string agImageUrl = "https://pbs.twimg.com/profile_images/1097424048584220672/bXGEsWRT_200x200.png";
        public static string agHomeUrl = "https://www.joqr.co.jp/ag/";
        public static string agStreamUrlHls = "https://fms2.uniqueradio.jp/agqr10/aandg1.m3u8";
        public static string UrlListUrl = "https://urllist.example/api/urllist.php";
        

        //録画停止判定
        bool isRecordCanceled = false;

        //event
        public delegate void DownloadprogressEventHandler(VideoInfos videoinfos, string allinfo, string taskname, double progress, string maxSize, string downloadedSize, string eta, string saveDirectory);
        /// <summary>
        /// This class raises only three kinds of event: "download" with progress -1, "finished"
        /// with 100, or "Canceled" with 0, each with empty size and ETA strings and the current
        /// PathFileDirectory.
        /// </summary>
        public event DownloadprogressEventHandler DownloadprogressChanged;

        //A＆G ファイル一覧取得
        public async Task<List<VideoInfos>> GetVideoInfosTaskAsync()
        {
            // Task.Run unwraps the Task returned by the async GetVideoInfos, so callers await the
            // list itself while the lookup starts off the calling thread.
            return await Task.Run(() => GetVideoInfos());
        }

        public async Task<List<VideoInfos>> GetVideoInfos()
        {
            List<VideoInfos> videoinfosList = new List<VideoInfos>();
            //初期化
            isVideoInfos = false;
            title = "";

            //A&G stream URL取得
            string videoUrl = await GetStreamUrlFromServer();

                Streamlink streamlink = new Streamlink();

            //live check
            if (await streamlink.CanRecAsync(videoUrl))
            {
                VideoInfos info = new VideoInfos();
                info.VideoUrl = videoUrl;
                info.Extractor = "A＆G";
                info.Title = "A＆G";
                info.Thumbnail = agImageUrl;
                info.Id = DateTime.Now.ToString("yyyyMMddHHmmsss");
                info.isInfosFilled = true;
                info.Duration = "不明";

                videoinfosList.Add(info);

            }

            return videoinfosList;
        }

        public async Task<string> GetStreamUrlFromServer()
        {
            //初期値 = ag
            string stream_url = Ag.agStreamUrlHls;

            //urllist.phpから取得
            try
            {
                // Any failure falls through to the catch and leaves the default URL: a network
                // error, invalid JSON, or a body of JSON null, which deserializes to null and
                // makes the foreach throw.
                HttpClient client = new HttpClient();
                var response = await client.GetStringAsync(UrlListUrl);

                Dictionary<string, string> urlInfoList = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(response);

                //配信URL取得
                stream_url = Ag.agStreamUrlHls;
                foreach (KeyValuePair<string, string> item in urlInfoList)
                {
                    // Only the agHls key is used, and a map without it keeps the default URL.
                    if (item.Key == "agHls")
                    {
                        stream_url = item.Value;

                    }
                }

            }
            catch
            {
                //失敗ならag固定値
                stream_url = Ag.agStreamUrlHls;

            }

            return stream_url;

        }

        //A＆G ダウンロード
        public async void DownloadTaskAsync(VideoInfos videoinfos, string pathDownload, string metaOption = "")
        {
            // Because this method is async void, callers cannot await it or observe its
            // exceptions; completion is reported only through DownloadprogressChanged.
            await Task.Run(() => Download(videoinfos, pathDownload));
        }

        //A＆G ダウンロード
        public void Download(VideoInfos videoinfos, string pathDownload, string metaOption = "")

        {

            // Stored in the field because RecProcessStart and the output handler report events for
            // this item without receiving it as a parameter.
            this.videoinfos = videoinfos;

            //オーディオならこっち
            if (videoinfos.MediaType == "MUSIC")
            {
                DownloadMusic(videoinfos, pathDownload, metaOption);
            }
            else
            {
                DownloadVideo(videoinfos, pathDownload, metaOption);
            }

        }

        //A＆G動画 ダウンロード
        public void DownloadVideo(VideoInfos videoinfos, string pathDownload, string metaOption = "")
        {
            try
            {
                //録画ファイルの出力先フルパス初期化
                string filename = SpecialChars.EscapeTitleString(videoinfos.Title).Replace("　", "").Replace(" ", "");
                // Half- and full-width spaces are stripped first; a name of 50 or more characters
                // is cut to its first 49, so 60 becomes 49, while a 49-character name is kept.
                if (filename.Length >= 50)
                {
                    filename = filename.Substring(0, 49);
                }
                string outputFileFullPath = pathDownload + "\\" + filename + ".mp4";

                //--default-stream { name }                   Default stream quality.
                string option = "\"" + videoinfos.VideoUrl + "\" --default-stream best -f -o \"" + outputFileFullPath + "\"";


                //録画ディレクトリのベースPath更新　録画完了後のStart用
                PathFileDirectory = pathDownload;

                //保存先ディレクトリがなければ作成
                string directory = System.IO.Path.GetDirectoryName(outputFileFullPath);

                // CreateDirectory also creates any missing parent directories.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                RecProcessStart(option);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Ag.DownloadVideo", null);
                // Errors while building the path or creating the directory are logged and reported
                // as Canceled with progress 0; RecProcessStart catches its own errors, so they do
                // not reach here.
                DownloadprogressChanged?.Invoke(videoinfos, "Canceled", "Canceled", 0, "", "", "", PathFileDirectory);
            }
        }

        //A＆G音声 ダウンロード
        public void DownloadMusic(VideoInfos videoinfos, string pathDownload, string metaOption = "")
        {
            try
            {


                //録画ファイルの出力先フルパス初期化
                string filename = SpecialChars.EscapeTitleString(videoinfos.Title).Replace("　", "").Replace(" ", "");
                if (filename.Length >= 50)
                {
                    filename = filename.Substring(0, 49);
                }
                string outputFileFullPath = pathDownload + "\\" + filename + ".mp4";

                //--default-stream { name }                   Default stream quality.
                string option = "\"" + videoinfos.VideoUrl + "\" --default-stream best -f -o \"" + outputFileFullPath + "\"";

                //録画ディレクトリのベースPath更新　録画完了後のStart用
                PathFileDirectory = pathDownload;

                //保存先ディレクトリがなければ作成
                string directory = System.IO.Path.GetDirectoryName(outputFileFullPath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                RecProcessStart(option);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Ag.DownloadMusic", null);
                DownloadprogressChanged?.Invoke(videoinfos, "Canceled", "Canceled", 0, "", "", "", PathFileDirectory);
            }
        }


        private void RecProcessStart(string option)
        {
            Streamlink streamlink = new Streamlink();

            //streamlink存在チェック
            if (!File.Exists(streamlink.pathStreamlink))
            {
                // If the streamlink executable is missing, nothing is recorded and Canceled is
                // raised.
                DownloadprogressChanged?.Invoke(videoinfos, "Canceled", "Canceled", 0, "", "", "", PathFileDirectory);
                return;
            }


            try
            {

                // プロセス作成
                RecProcess.StartInfo.CreateNoWindow = true;
                // Redirection requires UseShellExecute to be false; redirecting stdout and stderr
                // lets BeginOutputReadLine and BeginErrorReadLine feed the handlers below line by
                // line.
                RecProcess.StartInfo.UseShellExecute = false;
                RecProcess.StartInfo.RedirectStandardOutput = true;
                RecProcess.StartInfo.RedirectStandardError = true;
                RecProcess.StartInfo.RedirectStandardInput = true;
                RecProcess.EnableRaisingEvents = true;
                RecProcess.OutputDataReceived += RecProcessOutputDataReceived;
                RecProcess.ErrorDataReceived += RecProcessErrorDataReceived;

                //非表示にしたい場合
                RecProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

                RecProcess.StartInfo.FileName = streamlink.pathStreamlink;
                RecProcess.StartInfo.Arguments = option;
                RecProcess.Start();
                RecProcess.BeginOutputReadLine();
                RecProcess.BeginErrorReadLine();
                // WaitForExit blocks the calling thread for the whole recording, while the output
                // handlers keep firing on other threads; DownloadTaskAsync therefore runs Download
                // on the thread pool.
                RecProcess.WaitForExit();

                // A stop through StopDownload and a natural exit both raise "finished" with
                // progress 100.
                if (isRecordCanceled)
                {
                    //録画が停止した場合 100%として終了
                    DownloadprogressChanged?.Invoke(videoinfos, "finished", "finished", 100, "", "", "", PathFileDirectory);
                }
                else
                {
                    //録画が完了した場合 録画が終わったら100%として終了
                    DownloadprogressChanged?.Invoke(videoinfos, "finished", "finished", 100, "", "", "", PathFileDirectory);
                }
                RecProcess.Dispose();

            }
            catch (Exception ex)
            {
                // Start failures, such as a path that cannot be run, are logged and reported as
                // Canceled with progress 0.
                ErrorLogs.Write(ex, "Ag.RecProcessStart", null);
                DownloadprogressChanged?.Invoke(videoinfos, "Canceled", "Canceled", 0, "", "", "", PathFileDirectory);
            }
        }

        private void RecProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {

            //ダウンロード速度とかのエラー情報が来てる時がある
            if (!String.IsNullOrEmpty(e.Data))
            {
                try
                {
                    // Each non-empty stdout line only signals activity, because its text is not
                    // parsed: progress -1 and empty size and ETA fields.
                    string allinfo = "download", taskname = "download";
                    double progress = -1;
                    string maxsizeh = "", downloadedSizeh = "", eta = "";
                    DownloadprogressChanged?.Invoke(videoinfos, allinfo, taskname, progress, maxsizeh, downloadedSizeh, eta, PathFileDirectory);

                }
                catch (Exception ex)
                {
                    DogaRec.Common.ErrorLogs.Write(ex, "RadioRecorder.timeFreeRecProcessOutputDataReceived", null);
                }
            }
        }

        /// <summary>
        /// stderr lines are read and discarded, and reading them keeps the redirected pipe from
        /// filling and stalling the process.
        /// </summary>
        private void RecProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        //録画終了処理
        public void StopDownload()
        {
            //録画停止
            isRecordCanceled = true;

            // isRecordCanceled is set before the kill, so RecProcessStart sees it once WaitForExit
            // returns. HasExited throws when no process has been started, and that exception, like
            // any other here, is swallowed.
            try
            {
                if (RecProcess != null && !RecProcess.HasExited)
                {
                    KillProcessTree(RecProcess);
                }
            }
            catch (Exception ex)
            {
                string exSource = ex.Source;
            }
        }

        private void KillProcessTree(Process process)
        {
            string taskkillPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "taskkill.exe");
            using (Process killer = new Process())
            {
                killer.StartInfo.FileName = taskkillPath;
                // /T ends the process and every child it started, and /F forces termination; the
                // wait for taskkill lasts at most 1000 ms.
                killer.StartInfo.Arguments = string.Format("/PID {0} /T /F", process.Id);
                killer.StartInfo.CreateNoWindow = true;
                killer.StartInfo.UseShellExecute = false;
                killer.Start();
                killer.WaitForExit(1000);
            }
        }
    }
}
