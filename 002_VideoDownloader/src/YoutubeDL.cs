/*
 * Wraps a command-line downloader executable kept in a libs folder under the working directory,
 * plus a separate in-process download route for NicoVideo links. Queries such as the download
 * check, cache removal, audio URL, metadata, version and update each start their own short-lived
 * process. Download clears the cache, then DownloadVideo or DownloadMusic builds an argument
 * string and processStart runs it on the shared process field; the two data-received handlers
 * parse its output and report to DownloadprogressChanged subscribers. Videoinfos and PathDownload
 * hold the current job, so one instance tracks one download at a time, and StopDownload ends it by
 * setting the cancel flag and killing that process. The Nico route uses FileDownloader events
 * instead and reports through the same event with the same "Canceled" and "finished" markers.
 */
namespace VideoDownloader
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Web.Script.Serialization;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using DogaRec.Class;
    public class YoutubeDL
    {
        /// <summary>
        /// Paths are built from the current working directory when the instance is created, not
        /// from the program's own folder. Changing the working directory before construction
        /// changes which binaries are looked up. Every operation that runs the executable first
        /// checks File.Exists on pathYoutubeDL and returns an empty or false result when it is
        /// missing.
        /// </summary>
        public string pathYoutubeDL = System.IO.Directory.GetCurrentDirectory() + @"\libs\yt-dlp.exe";
        public string pathYoutubeDLx86 = System.IO.Directory.GetCurrentDirectory() + @"\libs\yt-dlp_x86.exe";
        public string pathFFMpeg = System.IO.Directory.GetCurrentDirectory() + @"\libs\ffmpeg.exe";
        public VideoInfos Videoinfos;
        public string PathDownload;
        /// <summary>
        /// allinfo carries either the raw output line or one of the markers "Canceled" or
        /// "finished". taskname is "download", "ffmpeg", an empty string or the same marker.
        /// progress is 0 to 100, or -1 for lines read from stderr. The size and eta values are
        /// passed on as text, just as they were parsed.
        /// </summary>
        public delegate void DownloadprogressEventHandler(VideoInfos videoinfos, string allinfo, string taskname,  double progress, string maxSize, string downloadedSize, string eta, string saveDirectory);
        public event DownloadprogressEventHandler DownloadprogressChanged;
        /// <summary>
        /// Download and the rerun in processStart both replace this field with a new instance.
        /// StopDownload kills whichever instance is current at the time it is called.
        /// </summary>
        private Process process = new Process();
        /// <summary>
        /// Replaced on each GetVideoInfos call and held here so CancelGetVideoInfos, called from
        /// another thread, can kill the running query.
        /// </summary>
        private Process processGetVideoInfos = new Process();
        /// <summary>
        /// Download resets this flag and StopDownload sets it. processStart reads it after the
        /// process exits to choose between a Canceled report and a finished report.
        /// </summary>
        private bool isDownloadCanceled = false;
        /// <summary>
        /// Reset at the start of GetVideoInfos and set by CancelGetVideoInfos. When it is set,
        /// GetVideoInfos returns an empty list even if parsing succeeded.
        /// </summary>
        private bool isGetVideoInfosCanceled = false;

        /// <summary>
        /// ニコニコ動画のダウンロードを管理するオブジェクト
        /// </summary>
        private FileDownloader nicoDownloader;

        /// <summary>
        /// 処理中かどうか
        /// </summary>
        private bool processing = false;

        public YoutubeDL()
        {
            try
            {
                // On a 32-bit operating system the x86 build of the executable replaces the
                // default path.
                if (!Environment.Is64BitOperatingSystem)
                {
                    pathYoutubeDL = pathYoutubeDLx86;
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed and the default 64-bit path stays in use.
                var comment = ex.Source;
            }
        }

        /// <summary>
        /// Wraps a value in double quotes for the Windows command-line parsing rules. Backslashes
        /// stay literal unless a quote follows them, so a run of n backslashes before a quote
        /// becomes 2n+1 backslashes. A trailing run is doubled so it cannot escape the closing
        /// quote. Example: a\"b becomes "a\\\"b", and C:\dir\ becomes "C:\dir\\". Null is treated
        /// as empty and gives "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
            {
                value = "";
            }
            var sb = new System.Text.StringBuilder("\"");
            // Counts pending backslashes. How many to write is only known once the next character
            // is seen.
            var backslashes = 0;
            foreach (var ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    // The backslash is held back here and written later, either doubled or as-is
                    // depending on what follows.
                    continue;
                }
                if (ch == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                    sb.Append('"');
                }
                else
                {
                    sb.Append('\\', backslashes);
                    sb.Append(ch);
                }
                backslashes = 0;
            }
            // A run at the end of the value sits just before the closing quote, so it is doubled.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        public async Task<bool> CanDownloadAsync(string videoUrl,string loginId="",string loginPwd="")
        {
            // Runs the blocking version on a thread-pool thread, so the caller is not held up by
            // the child process.
            return await Task.Run(() => CanDownload(videoUrl, loginId, loginPwd));
        }
        /// <summary>
        /// Runs a simulated, quiet download with warnings suppressed. The result is true only when
        /// stderr is empty after trimming, so any error text from the executable means false. The
        /// method returns false without starting anything when the executable is missing.
        /// </summary>
        public bool CanDownload(string videoUrl,string loginId = "" ,string loginPwd = "")
        {
            if (!File.Exists(pathYoutubeDL))
            {
                return false;
            }
            var option = "-s -q --no-warnings -i " + QuoteArgument(videoUrl);
            // Credentials are appended only when both the id and the password are non-empty. One
            // without the other is dropped.
            if (!string.IsNullOrEmpty(loginId)&& !string.IsNullOrEmpty(loginPwd)){
                option = option + " -u " + QuoteArgument(loginId) + " -p " + QuoteArgument(loginPwd);
            }
            var p = System.Diagnostics.Process.Start(new ProcessStartInfo()
            {
                FileName = pathYoutubeDL,
                Arguments = option,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });
            // Both streams are read to their end before WaitForExit. Only stderr decides the
            // result.
            var standardError = p.StandardError.ReadToEnd();
            var standardOutput = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Close();
            // Error output that holds only whitespace still counts as success.
            if (string.IsNullOrEmpty(standardError.Trim()))
            {
                return true;
            }else{
                return false;
            }
        }

        public async Task RemoveCacheAsync()
        {
            await Task.Run(() => RemoveCache());
        }
        /// <summary>
        /// Runs the executable with --rm-cache-dir, then drains and discards its output. It returns
        /// quietly when the executable is missing, and no result or error reaches the caller.
        /// </summary>
        public void RemoveCache()
        {
            if (!File.Exists(pathYoutubeDL))
            {
                return;
            }
            var option = "--rm-cache-dir";
            var p = System.Diagnostics.Process.Start(new ProcessStartInfo()
            {
                FileName = pathYoutubeDL,
                Arguments = option,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });
            var standardError = p.StandardError.ReadToEnd();
            var standardOutput = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Close();
        }

        public async Task<string> GetAudioUrlAsync(string videoUrl)
        {
            return await Task.Run(() => GetAudioUrl(videoUrl));
        }
        /// <summary>
        /// With -g the executable prints media URLs instead of downloading. The trimmed stdout is
        /// returned as it is, so several printed lines stay joined by their newlines. Returns ""
        /// when the executable is missing.
        /// </summary>
        public string GetAudioUrl(string videoUrl)
        {
            if (!File.Exists(pathYoutubeDL))
            {
                return "";
            }
            var option = "--audio-format best --extract-audio -g " + QuoteArgument(videoUrl);
            var p = System.Diagnostics.Process.Start(new ProcessStartInfo()
            {
                FileName = pathYoutubeDL,
                Arguments = option,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });
            var standardError = p.StandardError.ReadToEnd();
            var standardOutput = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Close();
            return standardOutput.Trim();
        }

        public async Task<List<VideoInfos>> GetVideoInfosTaskAsync(string videoUrl,string loginId = "", string loginPwd = "")
        {
            return await Task.Run(() => GetVideoInfos(videoUrl,loginId,loginPwd));
        }

        /// <summary>
        /// Asks the executable for JSON metadata with -j, which prints one JSON object per line.
        /// Each non-blank line becomes one VideoInfos carrying the given login id and password. The
        /// result is empty when the executable is missing, the output is blank, any line fails to
        /// parse, or the query was cancelled.
        /// </summary>
        public List<VideoInfos> GetVideoInfos(string videoUrl,string loginId = "", string loginPwd = "")
        {
            // Reset first so that a cancel from an earlier query does not empty this result.
            isGetVideoInfosCanceled = false;
            var videoInfos = new List<VideoInfos>();
            var option = "-ji -f bestvideo[ext=mp4]+bestaudio[ext=m4a]/best " + QuoteArgument(videoUrl);
            if (!string.IsNullOrEmpty(loginId) && !string.IsNullOrEmpty(loginPwd))
            {
                option = option + " -u " + QuoteArgument(loginId) + " -p " + QuoteArgument(loginPwd);
            }
            if (!File.Exists(pathYoutubeDL))
            {
                return videoInfos;
            }
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = pathYoutubeDL;
                psi.Arguments = option;
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                // Stored in the field rather than in a local so that CancelGetVideoInfos can reach
                // the running process.
                processGetVideoInfos = Process.Start(psi);
                // Blocks until the process closes stdout, which happens when it finishes or is
                // killed.
                var standardOutput = processGetVideoInfos.StandardOutput.ReadToEnd();
                if (processGetVideoInfos != null)
                {
                    processGetVideoInfos.WaitForExit();
                }
                if (processGetVideoInfos != null)
                {
                    processGetVideoInfos.Close();
                }

                if (string.IsNullOrEmpty(standardOutput.Trim()))
                {
                    return videoInfos;
                }
                // Entries are split on "\n" only, so a carriage return stays at the end of each
                // line.
                var standardOutputs = standardOutput.Split(new[] { "\n" }, StringSplitOptions.None);
                // Drops empty pieces, such as the one after the final newline.
                standardOutputs = standardOutputs.Where(x => !(string.IsNullOrEmpty(x))).ToArray();
                foreach (var so in standardOutputs)
                {
                    var videoInfo = new VideoInfos();
                    videoInfo.LoginId = loginId;
                    videoInfo.LoginPwd = loginPwd;

                    // MaxJsonLength is raised because a single entry's JSON can be larger than the
                    // serializer's default limit. Deserialize<dynamic> turns a JSON object into a
                    // Dictionary<string, object>, so TryGetValue and ContainsKey work on it.
                    var json =new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<dynamic>(so);
                    dynamic value;
                    // JSON nulls and missing keys are skipped, so those fields keep whatever value
                    // VideoInfos starts with.
                    if (json.TryGetValue("webpage_url", out value) && value!=null){
                        videoInfo.VideoUrl = value.ToString();
                    }
                    if (json.TryGetValue("title", out value) && value != null){
                        videoInfo.Title = value.ToString();
                    }
                    if (json.TryGetValue("id", out value) && value != null){
                        videoInfo.Id = value.ToString();
                    }
                    if (json.TryGetValue("description", out value) && value != null){
                        videoInfo.Description = value.ToString();
                    }
                    if (json.TryGetValue("extractor", out value) && value != null)
                    {
                        videoInfo.Extractor = value.ToString();
                    }
                    double sec = 0;
                    // duration is in seconds, and the format uses the hours component of the
                    // TimeSpan. For example, 3725.5 becomes 01:02:05. 90000 seconds is 1 day and 1
                    // hour, and gives 01:00:00 because the days part is not in the format.
                    if (json.TryGetValue("duration", out value) && value!=null && double.TryParse(value.ToString(), out sec))
                    {
                        TimeSpan ts = TimeSpan.FromSeconds(sec);
                        videoInfo.Duration = ts.ToString(@"hh\:mm\:ss");
                    }
                    try
                    {
                        if (json.TryGetValue("thumbnail", out value) && value != null)
                        {
                            videoInfo.Thumbnail = value.ToString();
                        }
                        // When the JSON has no thumbnail, a fixed placeholder image address is
                        // used instead.
                        if (string.IsNullOrEmpty(videoInfo.Thumbnail))
                        {
                            videoInfo.Thumbnail = "https://media.example/images/noimage.gif";
                        }
                    }
                    catch
                    {
                    }
                    
                    // Each entry gets the count of non-blank lines, which equals the number of
                    // entries in the result.
                    videoInfo.FileNum = standardOutputs.Length;
                    try
                    {
                        // The JSON array is copied into an ArrayList and converted to string[]. A
                        // non-string element makes ToArray throw. Tags and categories share one
                        // try block, so a failure on tags also leaves Categories unset.
                        if (json.ContainsKey("tags")){
                           videoInfo.Tags = (new System.Collections.ArrayList(json["tags"])).ToArray(typeof(string)) as string[];
                        }
                        if (json.ContainsKey("categories")){
                            if (json.TryGetValue("categories", out value) && value != null){
                                videoInfo.Categories = (new System.Collections.ArrayList(json["categories"])).ToArray(typeof(string)) as string[];
                            }
                        }
                    }
                    catch
                    {
                    }

                    // Set even when some fields were missing from the JSON.
                    videoInfo.isInfosFilled = true;
                    videoInfos.Add(videoInfo);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including malformed JSON on one line or a process torn down by a
                // cancel, discards every entry parsed so far.
                var comment = ex.Source;
                return new List<VideoInfos>();
            }
            // The cancel flag is checked only after all parsing is done, so a cancel that arrives
            // late still empties the result.
            if (!isGetVideoInfosCanceled)
            {
                return videoInfos;
            }
            else
            {
                return new List<VideoInfos>();
            }
        }
        public void CancelGetVideoInfos()
        {
            // The flag is set before the kill, so the result is thrown away even if the process
            // has already exited.
            isGetVideoInfosCanceled = true;
            try
            {
                if (processGetVideoInfos != null && !processGetVideoInfos.HasExited)
                {
                    // Kill ends the main process. KillProcessTree then runs taskkill on the same
                    // process id with /T. Errors from either step, such as the process exiting
                    // first, are swallowed.
                    processGetVideoInfos.Kill();
                    KillProcessTree(processGetVideoInfos);
                    processGetVideoInfos.Dispose();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// プロセスツリーを強制終了する
        /// </summary>
        /// <param name="process">操作対象プロセス</param>
        private void KillProcessTree(Process process)
        {
            // taskkill.exeのパスを作成する
            string system = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // taskkill.exe is taken from the Windows system folder rather than found through PATH.
            string taskKill = Path.Combine(system, "taskkill.exe");

            using(Process tk = new Process()){
                tk.StartInfo.FileName = taskKill;
                // /T also ends child processes of the given id, and /F forces termination.
                tk.StartInfo.Arguments = string.Format("/PID {0} /T /F", process.Id);
                tk.StartInfo.CreateNoWindow = true;
                tk.StartInfo.UseShellExecute = false;
                tk.Start();
                // Waits for taskkill to finish before the caller goes on to Dispose the process.
                tk.WaitForExit();
            }
        }
        public async void Download(VideoInfos videoinfos, string pathDownload, string metaOption = "",string loginId = "",string loginPwd = "")
        {
            // The cache is cleared before every download, so each download starts another process
            // run first. The stop flag and the process are reset before it, so a stop during the
            // clear still counts for this download.
            isDownloadCanceled = false;
            process = new Process();
            await RemoveCacheAsync();
            // The comparison with "MUSIC" is exact and case-sensitive. Any other MediaType,
            // including null, takes the video path.
            if (videoinfos.MediaType == "MUSIC")
            {
                DownloadMusic(videoinfos, pathDownload, metaOption, loginId, loginPwd);
            }
            else
            {
                DownloadVideo(videoinfos, pathDownload, metaOption, loginId, loginPwd);
            }
        }

        /// <summary>
        /// Stores the job in the shared fields that the output handlers read when they build
        /// events. It is async void, so the caller cannot await it, and completion is seen only
        /// through DownloadprogressChanged.
        /// </summary>
        public async void DownloadVideo(VideoInfos videoinfos, string pathDownload, string metaOption = "", string loginId = "", string loginPwd = "")
        {
            Videoinfos = videoinfos;
            PathDownload = pathDownload;
            var option = "";
            // Prefers separate mp4 video and m4a audio streams merged into an mp4. If that pair is
            // not available, the best single format is used.
            option = option + " -f bestvideo[ext=mp4]+bestaudio[ext=m4a]/best";
            option = option + " --merge-output-format mp4";
            // --newline prints each progress update as its own line, which the line-based
            // OutputDataReceived handler depends on.
            option = option + " --newline";
            option = option + " --prefer-ffmpeg";
            option = option + " --restrict-filenames";
            // --continue resumes from partial files already in the folder.
            option = option + " --continue";
            // metaOption is appended without a leading space, so the caller must start it with
            // one.
            if (!string.IsNullOrEmpty(metaOption)){
                option = option + metaOption;
            }
            // The output template is joined to the folder with the system's path separator.
            option = option + " -o " + QuoteArgument(Path.Combine(PathDownload, "%(title)s-%(id)s.%(ext)s")) + " " + QuoteArgument(Videoinfos.VideoUrl);
            if (!string.IsNullOrEmpty(loginId) && !string.IsNullOrEmpty(loginPwd))
            {
                option = option + " -u " + QuoteArgument(loginId) + " -p " + QuoteArgument(loginPwd);
            }
            // processStart blocks on a thread-pool thread until the process exits, including any
            // rerun.
            await Task.Run(()=>processStart(option));
        }

        /// <summary>
        /// Uses the same flow as DownloadVideo, but extracts the audio to m4a and does not pass
        /// --continue.
        /// </summary>
        public async void DownloadMusic(VideoInfos videoinfos, string pathDownload, string metaOption = "", string loginId = "", string loginPwd = "")
        {
            Videoinfos = videoinfos;
            PathDownload = pathDownload;
            var option = "";
            option = option + " -f bestvideo[ext=mp4]+bestaudio[ext=m4a]/best";
            option = option + " --extract-audio";
            option = option + " --audio-format m4a";
            option = option + " --newline";
            option = option + " --prefer-ffmpeg";
            option = option + " --restrict-filenames";
            if (!string.IsNullOrEmpty(metaOption))
            {
                option = option + metaOption;
            }
            option = option + " -o " + QuoteArgument(Path.Combine(PathDownload, "%(title)s-%(id)s.%(ext)s")) + " " + QuoteArgument(Videoinfos.VideoUrl);
            if (!string.IsNullOrEmpty(loginId) && !string.IsNullOrEmpty(loginPwd))
            {
                option = option + " -u " + QuoteArgument(loginId) + " -p " + QuoteArgument(loginPwd);
            }
            await Task.Run(()=>processStart(option));
        }

        public void StopDownload()
        {
            // The flag is set before the kill, so processStart's exit check also sees the cancel
            // and sends its own Canceled event.
            isDownloadCanceled = true;
            try
            {
                if (process != null && !process.HasExited)
                {
                    // Kill ends only the main process here; no tree kill is run.
                    process.Kill();
                }
            }
            catch
            {
            }
            if (nicoDownloader != null)
            {
                // A cancelled FileDownloader raises RunWorkerCompleted, and that handler reports
                // Canceled too.
                nicoDownloader.CancelAsync();
            }
            if (DownloadprogressChanged != null)
            {
                DownloadprogressChanged(Videoinfos, "Canceled", "Canceled", 0.0, "", "", "", PathDownload);
            }
        }

        private void processStart(string option, bool retry = true)
        {
            // A missing executable returns without raising any event, so subscribers get neither
            // finished nor Canceled.
            if (!File.Exists(pathYoutubeDL))
            {
                return;
            }
            try
            {

                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false; 
                process.StartInfo.RedirectStandardOutput = true;
                // Handlers are added on every call; each download and each rerun gets a fresh
                // Process, so they are attached once per process.
                process.OutputDataReceived+=new DataReceivedEventHandler(processOutputDataReceived);
                process.StartInfo.RedirectStandardError = true;
                process.ErrorDataReceived += new DataReceivedEventHandler(processErrorDataReceived);
                process.StartInfo.RedirectStandardInput = false;

                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.FileName = pathYoutubeDL;
                process.StartInfo.Arguments = option;
                // Start must come before BeginOutputReadLine and BeginErrorReadLine, because
                // asynchronous reading needs an already running process.
                process.Start();

                // From here output lines arrive through the handlers on thread-pool threads, so
                // subscribers are called off the caller's thread.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // With no timeout, WaitForExit also waits for the redirected streams to reach
                // their end, so every output event has been raised before the status check below.
                process.WaitForExit();
                if (isDownloadCanceled)
                {
                    if (DownloadprogressChanged != null)
                    {
                        DownloadprogressChanged(Videoinfos, "Canceled", "Canceled", 0.0, "", "", "", PathDownload);
                    }
                }
                else
                {
                    var isPartExist = false;
                    //ダウンロード完了、但し完了しても.partファイルが残っている場合があるため、再試行してみる
                    if (System.IO.Directory.Exists(PathDownload))
                    {
                        // Only the top level of the download folder is scanned, not its
                        // subfolders.
                        foreach (var fname in System.IO.Directory.GetFiles(PathDownload))
                        {
                            // The extension check is an exact, case-sensitive match on ".part".
                            if (System.IO.Path.GetExtension(fname) == ".part")
                            {
                                isPartExist = true;
                            }
                        }
                    }
                    if (isPartExist && retry)
                    {
                        // A fresh Process is needed because a started and exited one cannot be
                        // started again. The handlers are attached again inside the recursive
                        // call, which does not rerun again.
                        process = new Process();
                        processStart(option, false);
                    }
                    else
                    {
                        if (DownloadprogressChanged != null)
                        {
                            // A .part file in the folder, including one from another download,
                            // triggers one more full run with the same options; after it the run
                            // is reported finished.
                            DownloadprogressChanged(Videoinfos, "finished", "finished", 100, "", "", "", PathDownload);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // The exception is swallowed and no finished or Canceled event follows, so
                // subscribers do not learn that the run ended.
                var comment = ex.Source;
            }
        }

        /// <summary>
        /// Parses stdout progress lines by turning the words "of", "at" and "ETA" into ']'
        /// separators and removing spaces. For "[download]   0.1% of 48.36MiB at  3.82MiB/s ETA
        /// 00:12" this gives ["[download","0.1%","48.36MiB","3.82MiB/s","00:12"]. That yields
        /// progress 0.1, maxSize 48.36MiB, downloadedSize 3.82MiB/s (the text after "at"), and eta
        /// 00:12.
        /// </summary>
        private void processOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                var taskname = "";
                var progress = 0.0;
                var maxSize = "";
                var downloadedSize = "";
                var eta = "";
                //[download]   0.1% of 48.36MiB at  3.82MiB/s ETA 00:12
                var datas = e.Data.Replace("of", "]").Replace("at", "]").Replace("ETA", "]").Replace(" ", "").Split(']');
                // The first piece is "[download" because its closing bracket was consumed by the
                // split.
                if (datas[0] == "[download")
                {
                    taskname = "download";
                    // Only lines that split into exactly five pieces carry numbers. Other download
                    // lines are reported with progress 0, and so are lines where "of" or "at"
                    // appears inside another word and changes the count.
                    if (datas.Count() == 5)
                    {
                        double val;
                        if (!string.IsNullOrEmpty(datas[1]) && double.TryParse(datas[1].Replace("%", ""), out val))
                        {
                            progress = val;
                        }
                        if (datas[2] != null)
                        {
                            maxSize = datas[2];
                        }
                        if (datas[3] != null)
                        {
                            downloadedSize = datas[3];
                        }
                        if (datas[4] != null)
                        {
                            eta = datas[4];
                        }
                    }
                }
                else if (datas[0] == "[ffmpeg")
                {
                    taskname = "ffmpeg";
                }

                if (DownloadprogressChanged != null)
                {
                    // Every non-empty line is forwarded, including ones that are not recognised,
                    // with the raw text in allinfo and an empty taskname.
                    DownloadprogressChanged(Videoinfos, e.Data,taskname, progress, maxSize, downloadedSize, eta, PathDownload);
                }
            }
        }
        /// <summary>
        /// Every non-empty stderr line is reported as task "download" with progress -1. That is how
        /// subscribers can tell these lines apart from percentage updates.
        /// </summary>
        private void processErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                var taskname = "download";
                var progress = -1.0;
                var maxSize = "";
                var downloadedSize = "";
                var eta = "";

                var datas = e.Data;
                // Matches status lines shaped like "size= 1024kB time=00:00:10.00 bitrate=
                // 838.9kbits/s speed=2.01x". Each lazy group stops at the next label, and the last
                // group runs to the end of the line.
                Regex regex = new Regex(@"size=(?<size>.*?)time=(?<time>.*?)bitrate=(?<bitrate>.*?)speed=(?<speed>.*?)$",
          RegexOptions.Singleline | RegexOptions.IgnoreCase);

                //何かにマッチするか
                if (regex.IsMatch(datas))
                {
                    //マッチした最初の部分文字列を取得
                    var m = regex.Match(datas);
                    // In the example above, size gives downloadedSize "1024kB" and time gives eta
                    // "00:00:10.00". Lines that do not match are sent with these fields empty.
                    downloadedSize = m.Groups["size"].Value.Trim();
                    eta = m.Groups["time"].Value.Trim();
                }

                if (DownloadprogressChanged != null)
                {
                    DownloadprogressChanged(Videoinfos, e.Data, taskname, progress, maxSize, downloadedSize, eta, PathDownload);
                }
            }
        }

        public async void UpdateAsync()
        {
            // async void means the caller cannot await completion or see exceptions.
            await Task.Run(delegate
            {
                Update();
            });
        }
        /// <summary>
        /// Starts the executable with --update and returns right away. It does not wait or read
        /// output, so the caller cannot learn the outcome.
        /// </summary>
        public void Update()
        {
            var option = "";
            option = option + "--update";
            if (!File.Exists(pathYoutubeDL))
            {
                return;
            }
            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.FileName = pathYoutubeDL;
                p.StartInfo.Arguments = option;
                p.Start();
            }
            catch (Exception ex)
            {
                var comment = ex.Source;
            }
        }

        public async Task<bool> UpdateWithAdminAsync()
        {
            return await Task.Run(() => UpdateWithAdmin());
        }
        /// <summary>
        /// UseShellExecute must be true for the RunAs verb to ask for elevation. If Start throws,
        /// for example when elevation is refused, the method returns false.
        /// </summary>
        public bool UpdateWithAdmin()
        {
            var option = "";
            option = option + "--update";
            if (!File.Exists(pathYoutubeDL))
            {
                return false;
            }
            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.FileName = pathYoutubeDL;
                p.StartInfo.Arguments = option;
                p.StartInfo.Verb = "RunAs";
                p.Start();
                // Waits for the elevated process to exit, then sleeps a fixed 10 seconds before
                // returning.
                p.WaitForExit();
                System.Threading.Thread.Sleep(10000);
            }
            catch (Exception ex)
            {
                var comment = ex.Source;
                return false;
            }
            // True means the process was started and waited for. Its exit code is not checked.
            return true;
        }

        public async Task<string> GetVersionAsync()
        {
            return await Task.Run(() => GetVersion());
        }
        /// <summary>
        /// Returns the printed version with trailing CR and LF removed, or "" when the executable
        /// is missing. If an exception occurs after some output has been read, that partial text is
        /// returned.
        /// </summary>
        public string GetVersion()
        {
            string version = "";
            var option = "";
            option = option + "--version";
            if (!File.Exists(pathYoutubeDL))
            {
                return "";
            }
            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.FileName = pathYoutubeDL;
                p.StartInfo.Arguments = option;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardInput = false;
                p.Start();
                version = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
            }
            catch (Exception ex)
            {
                var comment = ex.Source;
            }
            // Only line breaks at the end are removed; spaces are kept.
            return version.TrimEnd('\r', '\n');
        }

        #region nicovideo
        //ニコニコ動画だけこちらで対応
        //とりあえずアカウントが有料会員でない前提で開発
        public async void DownloadNicoVideoYouTubeDL(VideoInfos videoinfos, string pathDownload, string metaOption = "", string loginId = "", string loginPwd = "")
        {
            // The job is stored before any work, so every Canceled event sent from the catch block
            // below carries this video and folder.
            Videoinfos = videoinfos;
            PathDownload = pathDownload;
            try
            {
                NicoVideo nv = new NicoVideo(loginId, loginPwd);
                nv.MessageEvent += new NicoVideo.MessageMethodDelegate(ShowStatus);
                // An empty id means no download starts, and it is reported as Canceled.
                var videoId = nv.GetId(new Uri(Videoinfos.VideoUrl));

                // An empty id is reported as Canceled without contacting anything further.
                if (!string.IsNullOrEmpty(videoId))
                {
                    //動画情報取得
                    Thumbinfo thumb = await nv.GetThumbinfoAsync(videoId);

                    //クッキーを取得
                    CookieContainer cookieContainer = nv.GetCookie(thumb.video_id, thumb.DownloadUrl, pathDownload, thumb.title.Trim() + "." + thumb.movie_type);

                    //サムネ以外のダウンロードURL
                    var url = nv.GetVideoUrl(thumb.video_id);

                    //ダウンロードを開始する
                    nicoDownloader = new FileDownloader(
                        url,
                        pathDownload,
                        DogaRec.Share.SpecialChars.EscapeTitleString(thumb.title.Trim()) + "." + thumb.movie_type,
                        cookieContainer);

                    // A new FileDownloader replaces the field on each call, so StopDownload always
                    // cancels the most recent one.
                    nicoDownloader.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(nicoDownloader_ProgressChanged);
                    nicoDownloader.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(nicoDownloader_RunWorkerCompleted);

                    // Progress and completion arrive through the two handlers above. An exception
                    // before this point is reported as Canceled.
                    nicoDownloader.RunWorkerAsync();
                }
                else if (DownloadprogressChanged != null)
                {
                    DownloadprogressChanged(Videoinfos, "Canceled", "Canceled", 0.0, "", "", "", PathDownload);
                }
            }
            catch (Exception ex)
            {
                // Also catches a malformed VideoUrl, because new Uri throws on invalid input.
                if (DownloadprogressChanged != null)
                {
                    DownloadprogressChanged(Videoinfos, "Canceled", "Canceled", 0.0, "", "", "", PathDownload);
                }
            }
        }
        /// <summary>
        /// Runs the same steps as the method above: read the id, fetch the thumbinfo, get cookies
        /// and the video URL, then start FileDownloader. GetCookie receives the raw trimmed title,
        /// while the saved file name uses EscapeTitleString.
        /// </summary>
        public async void DownloadNicoVideo(VideoInfos videoinfos, string pathDownload, string metaOption = "", string loginId = "", string loginPwd = "")
        {
            Videoinfos = videoinfos;
            PathDownload = pathDownload;
            try
            {
                NicoVideo nv = new NicoVideo(loginId, loginPwd);
                nv.MessageEvent += new NicoVideo.MessageMethodDelegate(ShowStatus);
                var videoId = nv.GetId(new Uri(Videoinfos.VideoUrl));

                if (!string.IsNullOrEmpty(videoId))
                {
                    //動画情報取得
                    Thumbinfo thumb = await nv.GetThumbinfoAsync(videoId);

                    //クッキーを取得
                    CookieContainer cookieContainer = nv.GetCookie(thumb.video_id, thumb.DownloadUrl, pathDownload, thumb.title.Trim() + "." + thumb.movie_type);

                    //サムネ以外のダウンロードURL
                    var url = nv.GetVideoUrl(thumb.video_id);

                    //ダウンロードを開始する
                    nicoDownloader = new FileDownloader(
                        url,
                        pathDownload,
                        DogaRec.Share.SpecialChars.EscapeTitleString(thumb.title.Trim()) + "." + thumb.movie_type,
                        cookieContainer);

                    nicoDownloader.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(nicoDownloader_ProgressChanged);
                    nicoDownloader.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(nicoDownloader_RunWorkerCompleted);

                    // RunWorkerAsync returns at once, so this method ends while the download is
                    // still running. Results arrive through the two handlers.
                    nicoDownloader.RunWorkerAsync();
                }
                else if (DownloadprogressChanged != null)
                {
                    DownloadprogressChanged(Videoinfos, "Canceled", "Canceled", 0.0, "", "", "", PathDownload);
                }
            }
            catch (Exception ex)
            {
                if (DownloadprogressChanged != null)
                {
                    DownloadprogressChanged(Videoinfos, "Canceled", "Canceled", 0.0, "", "", "", PathDownload);
                }
            }
        }
        /// <summary>
        /// ダウンロード完了
        /// 成功しても失敗しても呼ばれる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void nicoDownloader_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A cancelled run and one that ends with an error are both reported as Canceled.
            if (e.Cancelled || e.Error != null)
            {
                //中止された場合
                if (DownloadprogressChanged != null)
                {
                    DownloadprogressChanged(Videoinfos, "Canceled", "Canceled", 0.0, "", "", "", PathDownload);
                }
                return;
            }

            if (DownloadprogressChanged != null)
            {
                // Success is reported with progress 100 and empty size and eta values.
                DownloadprogressChanged(Videoinfos,"finished", "finished", 100, "", "", "", PathDownload);
            }
        }

        /// <summary>
        /// progressプログレスバー表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void nicoDownloader_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            //ダウンロード進捗が変更した場合
            //このイベントメソッドが連続で立て続け発生した場合、描画処理が以前の処理が終わっていない可能性がある
            //それを防ぐためにprocessingプロパティでブロックしている

            //以前の描画処理が終わっていなければ(処理中であれば)ブロックする
            if (processing)
            {
                return;
            }

            try
            {
                // Set inside the try so the finally always clears it, even if an event subscriber
                // throws.
                processing = true;

                // Percentages above 100 are capped at 100 before being shown or reported.
                ShowStatus((e.ProgressPercentage > 100 ? 100 : e.ProgressPercentage).ToString());
                ShowStatus("File Downloader - " + e.ProgressPercentage.ToString() + " %");
                var speed = String.Format(new FileSizeFormatProvider(), "{0:s}", nicoDownloader.DownloadSpeed);
                var tmpTime = TimeSpan.FromSeconds(nicoDownloader.ETA);
                // An ETA of 0 gives an empty string. The "mm':'ss" format drops hours, so 3725
                // seconds shows as 02:05.
                var eta = (nicoDownloader.ETA == 0 ? "" : tmpTime.ToString(@"mm':'ss"));
                ShowStatus(speed + eta);

                var taskname = "download";
                var progress = (e.ProgressPercentage > 100 ? 100 : e.ProgressPercentage);
                // FileSize in bytes is divided by 1024 twice. For example, 52428800 bytes gives
                // "50.00 MB".
                var maxSize = (nicoDownloader.FileSize / 1024.0f / 1024.0f).ToString("#.#0") + " MB";
                var downloadedSize = "";

                if (DownloadprogressChanged != null)
                {
                    // Unlike the stdout path, allinfo carries the task name here rather than a raw
                    // output line, and downloadedSize is always empty.
                    DownloadprogressChanged(Videoinfos, taskname, taskname, progress, maxSize, downloadedSize, eta, PathDownload);
                }

            }
            catch (Exception ex)
            {
                //エラーは握りつぶす
            }
            finally
            {
                //処理中フラグを中止にする
                processing = false;
            }
        }
        private void ShowStatus(string status)
        {
        }
        #endregion
    }
}
