/*
 * Wraps the youtube-dl executable, plus a FileDownloader path for nico videos, behind one class
 * driven through events. Link checks, metadata and audio URL lookups, cache clearing, version and
 * update calls each run youtube-dl as a child process and read its output. Downloads build an
 * option string, run it on a worker through processStart and turn each output line into a
 * DownloadprogressChanged call. A link check uses its own Process field, apart from the one
 * downloads use. Videoinfos, PathDownload and the stop flag are shared state for the current
 * download.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using Foundation;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Newtonsoft.Json;
using Security;
using DogaRec.Share;

namespace DogaRec.Class
{
    public class YouTubeDL
    {
        /// <summary>
        /// Raised with the result of a link check; true means youtube-dl wrote no error line.
        /// </summary>
        public delegate void CanDownloadComplatedEventHandler(bool result);
        /// <summary>
        /// Arguments: item, raw line or status word, task name, progress (0 to 100, or -1 when
        /// unknown), total size, a second size or rate text, a time text and the save folder.
        /// </summary>
        public delegate void DownloadprogressEventHandler(
            VideoInfos videoinfos,
            string allinfo,
            string taskname,
            double progress,
            string maxSize,
            string downloadedSize,
            string eta,
            string saveDirectory
        );
        public event CanDownloadComplatedEventHandler CanDownloadComplated;
        public event DownloadprogressEventHandler DownloadprogressChanged;
        /// <summary>
        /// These paths are resolved against the current directory when the instance is created.
        /// </summary>
        public string pathYoutubeDL = Directory.GetCurrentDirectory() + "/Libs/youtube-dl";
        public string pathFfmpeg = Directory.GetCurrentDirectory() + "/Libs/ffmpeg";
        public string pathUpdateScript = Directory.GetCurrentDirectory() + "/youtube-dl_update.scpt";
        public VideoInfos Videoinfos = new VideoInfos();
        public string PathDownload = "";
        /// <summary>
        /// Used by downloads and also reassigned by GetAudioUrl and GetVideoInfos; StopProcess and
        /// StopDownload kill whatever it holds.
        /// </summary>
        Process process = new Process();
        /// <summary>
        /// Kept apart from process so a link check can be killed and replaced without touching a
        /// running download.
        /// </summary>
        Process processCanDownload = new Process();
        bool isDownloadCanceled = false;
        /// <summary>
        /// Makes each check report once: only the first stderr event decides the result.
        /// </summary>
        bool canDownloadResultReceived = false;
        FileDownloader nicoDownloader;

        public YouTubeDL()
        {
            
        }

        /// <summary>
        /// Backslashes are escaped before quotes so the backslash added in front of a quote is not
        /// doubled; null becomes an empty quoted string. E.g. a"b\c becomes "a\"b\\c".
        /// </summary>
        internal static string QuoteArgument(string value)
        {
            return "\"" + (value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public void ProcessDispose()
        {
            // Disposes whatever process is held now; the next Download assigns a new one.
            process.Dispose();
        }

        public async Task CanDownloadAsync(string videoUrl, string loginId = "", string loginPwd = "")
        {
            await Task.Run(() => CanDownload(videoUrl, loginId, loginPwd));
        }

        public void CanDownload(string videoUrl, string loginId = "", string loginPwd = "")
        {
            // Without the executable the check fails at once with false.
            if (!File.Exists(pathYoutubeDL))
            {
                CanDownloadComplated?.Invoke(false);
                return;
            }

            var option = "";
            // -s simulates without downloading and -q with --no-warnings silence normal output, so
            // any stderr line is taken as an error.
            option += "-s -q --no-warnings " + QuoteArgument(videoUrl);

            // Credentials are added only when both are non-empty.
            if (!string.IsNullOrEmpty(loginId) && !string.IsNullOrEmpty(loginPwd))
            {
                option += " -u " + QuoteArgument(loginId) + " -p " + QuoteArgument(loginPwd);
            }

            // Kills and disposes the previous check's process so its error handler cannot report
            // into this check. A check has a process of its own, so a download keeps running.
            StopCanDownload();
            processCanDownload.Dispose();
            processCanDownload = new Process();
            processCanDownload.StartInfo.CreateNoWindow = true;
            processCanDownload.StartInfo.UseShellExecute = false;
            processCanDownload.StartInfo.RedirectStandardOutput = false;
            processCanDownload.StartInfo.RedirectStandardError = true;
            processCanDownload.StartInfo.RedirectStandardInput = false;
            processCanDownload.ErrorDataReceived += new DataReceivedEventHandler(Process_ErrorDataReceived);
            processCanDownload.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processCanDownload.StartInfo.FileName = pathYoutubeDL;
            processCanDownload.StartInfo.Arguments = option;
            // Reset just before Start so the new process's first stderr event delivers the result.
            canDownloadResultReceived = false;
            processCanDownload.Start();
            // Returns without waiting; the result arrives later through CanDownloadComplated on a
            // background thread.
            processCanDownload.BeginErrorReadLine();
        }

        void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (canDownloadResultReceived) return;
            // A null Data comes when stderr closes; if that is the first event, no error was
            // printed and the check succeeds.
            if (string.IsNullOrEmpty(e.Data))
            {
                //can download
                CanDownloadComplated?.Invoke(true);
            }
            else
            {
                //can not download
                CanDownloadComplated?.Invoke(false);
            }
            canDownloadResultReceived = true;
        }

        public async Task<string> GetAudioUrlAsync(string videoUrl)
        {
            return await Task.Run(() => GetAudioUrl(videoUrl));
        }

        public string GetAudioUrl(string videoUrl)
        {
            if (!File.Exists(pathYoutubeDL)) return "";
            var option = "";
            // -g prints media URLs instead of downloading; with --extract-audio and --audio-format
            // best the audio URL is asked for.
            option += "--audio-format best --extract-audio -g " + QuoteArgument(videoUrl);

            var psInfo = new ProcessStartInfo();
            psInfo.FileName = pathYoutubeDL;
            psInfo.Arguments = option;
            psInfo.CreateNoWindow = true;
            psInfo.UseShellExecute = false;
            psInfo.RedirectStandardError = true;
            psInfo.RedirectStandardOutput = true;

            process = Process.Start(psInfo);

            string result = process.StandardError.ReadToEnd();
            // The stderr text is read to its end and then dropped; the result is stdout alone.
            result = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();
            
            // Trim removes the final newline, so one URL comes back bare; an empty string means
            // nothing was printed.
            return result.Trim();
        }

        public async Task<List<VideoInfos>> GetVideoInfosTaskAsync(string videoUrl, string loginId = "", string loginPwd = "")
        {
            return await Task.Run(() => GetVideoInfos(videoUrl, loginId, loginPwd));
        }

        /// <summary>
        /// jsonで動画情報を取得する
        /// </summary>
        /// <param name="videoUrl">取得する動画URL</param>
        /// <param name="loginId">模刻アカウントログイン用</param>
        /// <param name="loginPwd">模刻アカウントログイン用</param>
        /// <returns>タイトル、サムネイル</returns>
        public List<VideoInfos> GetVideoInfos(string videoUrl, string loginId = "", string loginPwd = "")
        {
            // An empty list is returned for a missing executable, empty output or a failure before
            // the first entry.
            var vs = new List<VideoInfos>();

            var option = "";
            // -j prints one JSON object per video without downloading and -i continues past
            // errors, so a playlist gives one line per readable entry.
            option += "-ji -f bestvideo[ext=mp4]+bestaudio[ext=m4a]/best " + QuoteArgument(videoUrl);

            if (!string.IsNullOrEmpty(loginId) && !string.IsNullOrEmpty(loginPwd))
            {
                option += " -u " + QuoteArgument(loginId) + " -p " + QuoteArgument(loginPwd);
            }

            if (!File.Exists(pathYoutubeDL))
            {
                return vs;
            }

            try
            {
                var psInfo = new ProcessStartInfo();
                psInfo.FileName = pathYoutubeDL;
                psInfo.Arguments = option;
                psInfo.CreateNoWindow = true;
                psInfo.UseShellExecute = false;
                psInfo.RedirectStandardOutput = true;

                process = Process.Start(psInfo);

                // Only stdout is redirected; the child's stderr goes to this process's own.
                string result = process.StandardOutput.ReadToEnd();

                process.WaitForExit();
                process.Close();

                if (string.IsNullOrEmpty(result.Trim()))
                {
                    return vs;
                }

                var splitTxt = "\n";
                // Output is split on "\n" and empty pieces, such as the one after the final
                // newline, are dropped.
                var newLineResult = result.Split(new string[] { splitTxt }, StringSplitOptions.None);
                foreach (var line in newLineResult.Where(x => !string.IsNullOrEmpty(x)).ToArray())
                {
                    var v = new VideoInfos();
                    // JSON nulls leave the VideoInfos defaults in place; VideoUrl is then set from
                    // webpage_url so later downloads use the page address.
                    v = JsonConvert.DeserializeObject<VideoInfos>(line, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    v.VideoUrl = v.webpage_url;
                    vs.Add(v);
                }
            }
            catch (Exception ex)
            {
                // A bad line ends parsing, but entries read before it are still returned.
                string errmsg = ex.Source;
            }

            return vs;
        }

        /// <summary>
        /// キャッシュ削除
        /// </summary>
        public async Task RemoveCacheAsync()
        {
            await Task.Run(() => RemoveCache());
        }

        /// <summary>
        /// キャッシュ削除
        /// </summary>
        public void RemoveCache()
        {
            // Does nothing without the executable.
            if (!File.Exists(pathYoutubeDL)) return;
            var option = "";
            // --rm-cache-dir makes youtube-dl delete its cache directory.
            option += "--rm-cache-dir";

            var psInfo = new ProcessStartInfo();
            psInfo.FileName = pathYoutubeDL;
            psInfo.Arguments = option;
            psInfo.CreateNoWindow = true;
            psInfo.UseShellExecute = false;
            psInfo.RedirectStandardError = true;
            psInfo.RedirectStandardOutput = true;

            var process = Process.Start(psInfo);

            string result = process.StandardError.ReadToEnd();
            result = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();

            return;
        }

        /// <summary>
        /// As async void it returns at its first await; the end of the download is known only
        /// through DownloadprogressChanged. The cache is cleared before the media type picks the
        /// music or video path.
        /// </summary>
        public async void Download(VideoInfos videoinfos, string pathDownload, string metaOption = "", string loginId = "", string loginPwd = "")
        {
            // The stop flag and the process are reset first, so a stop during the cache clear
            // still counts for this download.
            isDownloadCanceled = false;
            process = new Process();
            //remove cachewait
            await RemoveCacheAsync();

            //choose download type
            if (videoinfos.MediaType == "music")
            {
                // DownloadMusic and DownloadVideo are async void too, so Download ends once they
                // hand off to their worker, not when the download ends.
                DownloadMusic(videoinfos, pathDownload, metaOption, loginId, loginPwd);
            }
            else
            {
                DownloadVideo(videoinfos, pathDownload, metaOption, loginId, loginPwd);
            }
        }

        public void StopProcess()
        {
            // Unlike StopDownload it raises no Canceled itself and also ends a running link check;
            // processStart still reports Canceled when the killed process exits.
            isDownloadCanceled = true;
            try
            {
                if (process != null && !process.HasExited)
                    process.Kill();
            }
            catch
            {
            }
            StopCanDownload();
        }

        /// <summary>
        /// Ends a running link check.
        /// </summary>
        void StopCanDownload()
        {
            try
            {
                // Kill is tried only on a running check; on the first check the process was never
                // started, HasExited throws and the error is swallowed.
                if (!processCanDownload.HasExited)
                    processCanDownload.Kill();
            }
            catch
            {
            }
        }

        public async void DownloadVideo(VideoInfos videoinfos, string pathDownload, string metaOption = "", string loginId = "", string loginPwd = "")
        {
            // Stored for the output handlers, which report against them.
            Videoinfos = videoinfos;
            PathDownload = pathDownload;

            //保存先ファイルパス
            var directory = NSUrl.FromFilename(pathDownload);

            var option = "";

            option += " -f bestvideo[ext=mp4]+bestaudio[ext=m4a]/best";
            //mac+windowsで音声が入らなかった。704モンキーパッチしたら解消されたが。
            //streammapというものも安定してくれないのでbestvideo[ext=mp4]+bestaudio[ext=m4a]/bestで
            option += " --merge-output-format mp4";
            // --no-part writes straight to the final file name, and --continue lets a partly
            // written file be resumed.
            option += " --no-part";
            option += " --newline";//改行を入れる
            option += " --prefer-ffmpeg";//ffmpegを使用する
            option += " --continue";

            // Points youtube-dl at the ffmpeg binary in the Libs folder for merging.
            option += " --ffmpeg-location \"" + pathFfmpeg + "\"";

            if (!string.IsNullOrEmpty(metaOption))
            {
                // metaOption is appended as given, so it must start with a space.
                option += metaOption;
            }

            // The template names each file title-id.ext in the folder, e.g. "My Clip-abc123.mp4";
            // the quoted URL follows, then any credentials.
            option += " -o \"" + directory.Path + "/%(title)s-%(id)s.%(ext)s\" " + QuoteArgument(Videoinfos.VideoUrl);
            
            if (!string.IsNullOrEmpty(loginId) && !string.IsNullOrEmpty(loginPwd))
            {
                option += " -u " + QuoteArgument(loginId) + " -p " + QuoteArgument(loginPwd);
            }

            // Runs processStart, which blocks until youtube-dl exits, on a worker instead of the
            // caller's thread.
            await Task.Run(() => processStart(option));
        }

        public async void DownloadMusic(VideoInfos videoinfos, string pathDownload, string metaOption = "", string loginId = "", string loginPwd = "")
        {
            Videoinfos = videoinfos;
            PathDownload = pathDownload;

            var option = "";

            option += " -f bestvideo[ext=mp4]+bestaudio[ext=m4a]/best";
            // --extract-audio with --audio-format m4a has ffmpeg turn the fetched media into an
            // .m4a file.
            option += " --extract-audio";
            option += " --audio-format m4a";
            option += " --no-part";
            option += " --newline";//改行を入れる
            option += " --prefer-ffmpeg";//ffmpegを使用する

            option += " --ffmpeg-location \"" + pathFfmpeg + "\"";

            if (!string.IsNullOrEmpty(metaOption))
            {
                option += metaOption;
            }

            // Here the folder string goes into the template as given, without NSUrl.
            option += " -o \"" + PathDownload + "/%(title)s-%(id)s.%(ext)s\" " + QuoteArgument(Videoinfos.VideoUrl);

            if (!string.IsNullOrEmpty(loginId) && !string.IsNullOrEmpty(loginPwd))
            {
                option += " -u " + QuoteArgument(loginId) + " -p " + QuoteArgument(loginPwd);
            }

            await Task.Run(() => processStart(option));
        }

        public void StopDownload()
        {
            // Unlike StopProcess it also cancels a running nico worker and reports Canceled at
            // once, even when nothing was running; processStart may report Canceled again when the
            // killed process exits.
            isDownloadCanceled = true;
            try
            {
                if (process != null && !process.HasExited)
                    process.Kill();
            }
            catch
            {
            }
            nicoDownloader?.CancelAsync();
            DownloadprogressChanged?.Invoke(Videoinfos, "Canceled", "Canceled", 0, "", "", "", PathDownload);
        }

        void processStart(string option)
        {
            // A missing executable returns quietly with no event raised.
            if (!File.Exists(pathYoutubeDL))
            {
                return;
            }
                
            try
            {
                // Handlers are added every time; each download gets a fresh process from Download,
                // so they are attached once per process.
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.OutputDataReceived += new DataReceivedEventHandler(processOutputDataReceived);
                process.StartInfo.RedirectStandardError = true;
                process.ErrorDataReceived += new DataReceivedEventHandler(processErrorDataReceived);
                process.StartInfo.RedirectStandardInput = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.FileName = pathYoutubeDL;
                process.StartInfo.Arguments = option;
                process.Start();
                // Both streams are read line by line in the background while WaitForExit blocks
                // this worker.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
                // The flag is cleared when Download starts, so only a stop during this download
                // reports it as Canceled.
                if (isDownloadCanceled)
                {
                    DownloadprogressChanged?.Invoke(Videoinfos, "Canceled", "Canceled", 0, "", "", "", PathDownload);
                }
                else
                {
                    // Reached on any exit without a stop request, whatever the exit code.
                    DownloadprogressChanged?.Invoke(Videoinfos, "finished", "finished", 100, "", "", "", PathDownload);
                }
            }
            catch (Exception ex)
            {
                // Start failures are swallowed and no event is raised.
                var a = ex.Source;
            }
        }

        void processOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data)) return;

            
            string taskname = "";
            double progress = 0;
            string filesize = "";
            string downloadSize = "";
            string eta = "";

            // Each separator word becomes "]" and spaces are removed, so the sample below becomes
            // "[download]0.0%]3.83MiB]81.62KiB/s]00:48" and splits into five parts: tag, percent,
            // total size, rate and remaining time.
            string[] logLines = e.Data.Replace("of", "]").Replace("at", "]").Replace("ETA", "]").Replace(" ", "").Split(']');
            //[download]   0.0% of 3.83MiB at 81.62KiB/s ETA 00:48
            if(logLines[0] == "[download")
            {
                taskname = "download";
                // Other download lines split into another count, e.g. in "[download] Destination:
                // ..." the "at" in Destination is replaced too, so they go out with progress 0.
                if(logLines.Count() == 5)
                {
                    double tryProgress;
                    if (!string.IsNullOrEmpty(logLines[1]) && double.TryParse(logLines[1].Replace("%", ""),  out tryProgress))
                    {
                        progress = tryProgress;
                    }
                    // In the sample the total is "3.83MiB", and the rate "81.62KiB/s" is what goes
                    // into the downloadedSize argument.
                    if (logLines[2] != null) filesize = logLines[2];
                    if (logLines[3] != null) downloadSize = logLines[3];
                    if (logLines[4] != null) eta = logLines[4];
                }
                    
            }
            else if (logLines[0] == "[ffmpeg")
            {
                // ffmpeg lines carry only the task name; progress stays 0.
                taskname = "ffmpeg";
            }

            // Every non-empty line is raised with its raw text, even one tagged neither download
            // nor ffmpeg.
            DownloadprogressChanged?.Invoke(Videoinfos, e.Data, taskname, progress, filesize, downloadSize, eta, PathDownload);
        }

        void processErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data)) return;

            // Every stderr line is reported as download with unknown progress -1.
            string taskname = "download";
            double progress = -1;
            string filesize = "";
            string downloadSize = "";
            string eta = "";


            // For a line like "size=  2048kB time=00:01:05.00 bitrate=... speed=..." downloadSize
            // becomes "2048kB" and the eta argument gets the time text "00:01:05.00".
            Regex reg = new Regex("size=(?<size>.*?)time=(?<time>.*?)bitrate=(?<bitrate>.*?)speed=(?<speed>.*?)$", RegexOptions.Singleline | RegexOptions.RightToLeft);
            if (reg.IsMatch(e.Data))
            {
                Match match = reg.Match(e.Data);
                if(match.Groups["size"] != null)
                {
                    downloadSize = match.Groups["size"].Value.Trim();
                }
                if(match.Groups["time"] != null)
                {
                    eta = match.Groups["time"].Value.Trim();
                }
            }

            DownloadprogressChanged?.Invoke(Videoinfos, e.Data, taskname, progress, filesize, downloadSize, eta, PathDownload);
        }


        public async void UpdateAsync()
        {
            await Task.Run(() => Update());
        }
        public void Update()
        {
            var option = "";
            option += "--update";

            if (!File.Exists(pathYoutubeDL))
            {
                return;
            }
            try
            {
                Process p = new Process();
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.FileName = pathYoutubeDL;
                p.StartInfo.Arguments = option;
                // Update starts youtube-dl --update and returns without waiting for it or checking
                // its result.
                p.Start();
            }
            catch(Exception ex)
            {
                string errmsg = ex.Source;
            }
        }

        public async Task<bool> UpdateWithAdminAsync()
        {
            return await Task.Run(() => UpdateWithAdmin());
        }

        /// <summary>
        /// youtubedlを管理者権限でアップデートする
        /// </summary>
        /// <returns></returns>
        public bool UpdateWithAdmin()
        {
            // Returns false without the executable.
            if (!File.Exists(pathYoutubeDL))
            {
                return false;
            }
            try
            {
                AuthorizationFlags flags = AuthorizationFlags.Defaults;

                using (Security.Authorization auth = Security.Authorization.Create(flags))
                {
                    // sh -c runs the youtube-dl --update command with administrator rights once
                    // the system has granted authorization.
                    var arguments = new String[] { "-c", "\"\"" + pathYoutubeDL + " --update\"\"" };
                    var err = auth.ExecuteWithPrivileges("/bin/sh", flags, arguments);
                    if (err == 0)
                    {
                        // A zero result counts as success; the thread sleeps 10 seconds to give
                        // the update time before true is returned.
                        System.Threading.Thread.Sleep(10000);
                        return true;
                    }
                    return false;

                }
            }
            catch (Exception ex)
            {
                var a = ex.Source;
                // Any exception gives false.
                return false;
            }
        }

        public async Task<string> GetVersionAsync()
        {
            return await Task.Run(() => GetVersion());
        }

        public string GetVersion()
        {
            string result = "";

            string option = "";
            option += "--version";

            if (!File.Exists(pathYoutubeDL))
            {
                return "";
            }
            try
            {
                Process p = new Process();
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.FileName = pathYoutubeDL;
                p.StartInfo.Arguments = option;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardInput = false;
                p.Start();
                // Reads all of stdout before waiting for the exit.
                result = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
            }
            catch (Exception ex)
            {
                string errmsg = ex.Source;
            }
            // Only trailing CR and LF are removed; a missing executable or a failure gives an
            // empty string.
            return result.TrimEnd('\r', '\n');
        }

        //download nico video

        public async void DownloadNicoVideoYouTubeDL(VideoInfos videoinfos, string pathDownload, string metaOption = "", string loginId = "", string loginPwd = "")
        {
            // Stored so the progress and completion handlers can report against this item and
            // folder.
            Videoinfos = videoinfos;
            PathDownload = pathDownload;

            try
            {
                // ShowStatus is empty, so NicoVideo's messages are dropped.
                NicoVideo nv = new NicoVideo(loginId, loginPwd);
                nv.MessageEvent += new Class.NicoVideo.MessageMethodDelegate(ShowStatus);
                string id = nv.GetId(new Uri(Videoinfos.VideoUrl));
                // An empty id ends the attempt with a Canceled report.
                if (!string.IsNullOrEmpty(id))
                {
                    // The steps run in order: thumbnail info, then cookies for the id and download
                    // URL, then the video URL; the cookies are handed to FileDownloader.
                    var thumbinfo = await nv.GetThumbinfoAsync(id);
                    var cookies = nv.GetCookie(thumbinfo.video_id, thumbinfo.DownloadUrl, pathDownload, thumbinfo.title.Trim() + "." + thumbinfo.movie_type);
                    var videoUrl = nv.GetVideoUrl(thumbinfo.video_id);

                    // The saved name is the escaped, trimmed title with movie_type as its
                    // extension.
                    nicoDownloader = new FileDownloader(videoUrl, pathDownload, SpecialChars.EscapeTitleString(thumbinfo.title.Trim()) + "." + thumbinfo.movie_type, cookies);

                    nicoDownloader.ProgressChanged += nicoDownloader_ProgressChanged;
                    nicoDownloader.RunWorkerCompleted += nicoDownloader_RunWorkerCompleted;
                    // RunWorkerAsync returns at once; progress and the end arrive through the two
                    // handlers, and StopDownload cancels through nicoDownloader.
                    nicoDownloader.RunWorkerAsync();
                }
                else
                {
                    DownloadprogressChanged?.Invoke(Videoinfos, "Canceled", "Canceled", 0, "", "", "", PathDownload);
                }
            }
            catch(Exception ex)
            {
                // Any failure, such as a VideoUrl that new Uri rejects, is reported as Canceled.
                DownloadprogressChanged?.Invoke(Videoinfos, "Canceled", "Canceled", 0, "", "", "", PathDownload);
            }
        }

        public async void DownloadNicoVideo(VideoInfos videoinfos, string pathDownload, string metaOption = "", string loginId = "", string loginPwd = "")
        {
            Videoinfos = videoinfos;
            PathDownload = pathDownload;

            try
            {
                // The same steps as DownloadNicoVideoYouTubeDL above.
                NicoVideo nv = new NicoVideo(loginId, loginPwd);
                nv.MessageEvent += new Class.NicoVideo.MessageMethodDelegate(ShowStatus);
                string id = nv.GetId(new Uri(Videoinfos.VideoUrl));
                if (!string.IsNullOrEmpty(id))
                {
                    var thumbinfo = await nv.GetThumbinfoAsync(id);
                    var cookies = nv.GetCookie(thumbinfo.video_id, thumbinfo.DownloadUrl, pathDownload, thumbinfo.title.Trim() + "." + thumbinfo.movie_type);
                    var videoUrl = nv.GetVideoUrl(thumbinfo.video_id);

                    nicoDownloader = new FileDownloader(videoUrl, pathDownload, SpecialChars.EscapeTitleString(thumbinfo.title.Trim()) + "." + thumbinfo.movie_type, cookies);

                    nicoDownloader.ProgressChanged += nicoDownloader_ProgressChanged;
                    nicoDownloader.RunWorkerCompleted += nicoDownloader_RunWorkerCompleted;
                    nicoDownloader.RunWorkerAsync();
                }
                else
                {
                    DownloadprogressChanged?.Invoke(Videoinfos, "Canceled", "Canceled", 0, "", "", "", PathDownload);
                }
            }
            catch (Exception ex)
            {
                DownloadprogressChanged?.Invoke(Videoinfos, "Canceled", "Canceled", 0, "", "", "", PathDownload);
            }
        }

        /// <summary>
        /// A cancelled worker and one that ends with an error are both reported as Canceled.
        /// </summary>
        void nicoDownloader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                DownloadprogressChanged?.Invoke(Videoinfos, "Canceled", "Canceled", 0, "", "", "", PathDownload);
            }
            else
            {
                // Only a worker that ends without error or cancel reports finished with 100.
                DownloadprogressChanged?.Invoke(Videoinfos, "finished", "finished", 100, "", "", "", PathDownload);
            }
        }

        /// <summary>
        /// Drops a progress report that arrives while an earlier one is still being handled.
        /// </summary>
        private bool processing = false;

        void nicoDownloader_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (processing) return;
            try
            {
                processing = true;
                // Percentages above 100 are clamped to 100, here and in the event.
                ShowStatus((e.ProgressPercentage > 100 ? 100 : e.ProgressPercentage).ToString());

                ShowStatus("File Downloader - " + e.ProgressPercentage.ToString() + " %");
                string speedText = string.Format(new FileSizeFormatProvider(), "{0:s}",
                    nicoDownloader.DownloadSpeed);

                // ETA counts seconds, e.g. 95 gives "01:35"; mm shows only the minutes part, so
                // 3700 seconds also prints "01:40", and a zero ETA gives an empty string.
                TimeSpan t = TimeSpan.FromSeconds(nicoDownloader.ETA);
                string remainTime;

                if (nicoDownloader.ETA == 0)//might be printed due to rounding error
                {
                    remainTime = "";
                }
                else
                {
                    remainTime = t.ToString(@"mm\:ss");
                }

                ShowStatus(speedText + remainTime);

                string taskname = "download";
                double progress = e.ProgressPercentage > 100 ? 100 : e.ProgressPercentage;
                // FileSize is divided by 1024 twice to give megabytes, e.g. 5242880 bytes are 5
                // MB.
                string filesize = (nicoDownloader.FileSize / 1024f / 1024f).ToString("#.#0") + " MB";
                string downloadSize = "";
                DownloadprogressChanged?.Invoke(Videoinfos, taskname, taskname, progress, filesize, downloadSize, remainTime, PathDownload);
                return;
            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                // Cleared in finally so an exception cannot block all later reports.
                processing = false;
            }
        }

        /// <summary>
        /// Left empty, so every status text passed here is discarded.
        /// </summary>
        void ShowStatus(string status)
        {
        }
    }
}
