/*
 * Drives the bundled ffmpeg executable as a child process to convert media, grab JPEG frames, read
 * stream details, join audio files, remux files in place and record the desktop. Each task builds
 * an argument string and passes it to Execute. Execute replaces the shared process, reads ffmpeg's
 * standard error line by line for duration and progress, and blocks until ffmpeg exits. The Async
 * variants run the same work on the thread pool. Progress goes either to a ProgressDialog on the
 * UI thread or to the ProgressChanged event, and completion is signalled through ExecuteCompleted.
 * The fields isCanceled, outfile and ffmpegProcess are shared by all runs, so overlapping runs on
 * one instance overwrite each other's state.
 */
using DogaRec.UI.Pages.Others;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

namespace DogaRec.Common
{
    public class FfmpegController
    {
        /// <summary>
        /// Defaults to libs\ffmpeg.exe beside the running assembly. The constructor switches it to
        /// libs\ffmpeg64.exe on a 64-bit OS, and Execute runs nothing when the chosen file is
        /// missing.
        /// </summary>
        public string pathFfmpeg = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffmpeg.exe";

        //動画ファイルのデータ
        public struct MovieInfo
        {
            /// <summary>
            /// GetVideoInfo fills this from ffmpeg's text output. Duration, start, bitrate, audio
            /// and video hold the matched text, or an empty string when their pattern is absent;
            /// width and height stay 0 when no size is found.
            /// </summary>
            public string file;          //File path
            /// <summary>
            /// Hours, minutes and whole seconds as ffmpeg prints them: "Duration: 00:06:52.40"
            /// gives "00:06:52", and the fractional seconds are not captured.
            /// </summary>
            public string duration;

            public string start;

            public string bitrate;

            public string audio;         //String			: audio (if the information is not available, an empty string is returned).

            public string video;         //String			: video (if the information is not available, an empty string is returned).

            /// <summary>
            /// Set only when GetVideoInfo is asked for it: megabytes with two decimals and an "MB"
            /// suffix.
            /// </summary>
            public string size;          //String			: file size

            public int width;

            public int height;
        }

        /// <summary>
        /// A new Process replaces this at the start of every Execute call, so StopProcess,
        /// ProgressDialog_Closed and FixFile act on the most recent ffmpeg run.
        /// </summary>
        Process ffmpegProcess = new Process();

        /// <summary>
        /// Stop時にKillしたらtrue
        /// </summary>
        bool isCanceled;

        /// <summary>
        /// 変換の場合は出力ファイルが存在するものとみなし、キャンセル時に削除する
        /// </summary>
        string outfile;

        /// <summary>
        /// Only Convert creates this, and only when a dialog is requested. While it is non-null,
        /// progress lines update it instead of raising ProgressChanged.
        /// </summary>
        ProgressDialog pd;

        /// <summary>
        /// One-shot timer shared by all runs. Execute arms it when a duration limit is given, and
        /// StopProcess stops it so a stopped recording raises no timed completion.
        /// </summary>
        Timer endTimer = new Timer();

        /// <summary>
        /// Total length of the input, read from ffmpeg's Duration line during a run and used as the
        /// 100% mark of the progress dialog. Convert and ConvertNoSync reset it to zero before
        /// starting.
        /// </summary>
        TimeSpan convertMediaDuration;

        public delegate void ProgressEventHandler(TimeSpan time);
        /// <summary>
        /// Raised with the elapsed encode time from each ffmpeg progress line when no dialog
        /// exists. DesktopCapture also raises it with negative seconds during its countdown.
        /// </summary>
        public event ProgressEventHandler ProgressChanged;

        /// <summary>
        /// Raised when ffmpeg exits, or earlier when a duration timer elapses. The async void
        /// methods such as Convert and DesktopCapture return to their callers early, so this event
        /// is how those callers learn a run has finished.
        /// </summary>
        public event EventHandler ExecuteCompleted;
        protected virtual void OnExecuteCompleted(EventArgs e)
        {
            ExecuteCompleted?.Invoke(this, e);
        }

        public FfmpegController()
        {
            try
            {
                // Is64BitOperatingSystem describes the OS, not this process, so a 32-bit process
                // on 64-bit Windows also uses ffmpeg64.exe.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    pathFfmpeg = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffmpeg64.exe";
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "DogaRec.Common.FfmpegController.FfmpegController", null);
            }
        }

        /// <summary>
        /// Re-encodes originalfile into _outfile and returns to the caller at its first await;
        /// being async void, its end is visible only through ExecuteCompleted. When the source is
        /// missing, it shows an error box and runs nothing. Example: ("a.flv", "x/y.mp4", "-vcodec
        /// libx264", true) runs ffmpeg with -y -i "a.flv" -vcodec libx264 "x_y.mp4" and shows a
        /// dialog, which is closed on the UI thread after ffmpeg exits.
        /// </summary>
        public async void Convert(string originalfile, string _outfile, string addOptions, bool isShowDialog)
        {
            if (!File.Exists(originalfile)) { 
                System.Windows.MessageBox.Show("変換元のファイルが見つかりませんでした。", "変換エラー", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            try
            {
                // Each run starts uncancelled; a finished or stopped earlier run must not cancel
                // this one.
                isCanceled = false;
                // Every "/" becomes "_", including any used as a folder separator. The result is
                // also the file deleted if a dialog run is cancelled.
                this.outfile = _outfile.Replace("/", "_");

                String options = "";
                // -y lets ffmpeg overwrite an existing output without asking for confirmation on
                // standard input.
                options += " -y";
                options += " -i \"" + originalfile + "\"";
                // An empty addOptions adds nothing. Extra options go between the input and the
                // output file, so ffmpeg applies them to the output.
                if (addOptions != "")
                {
                    options += " " + addOptions;
                }
                options += " \"" + this.outfile + "\"";

                // 経過表示
                if (isShowDialog == true)
                {
                    // WPF windows must be created on the thread that owns the dispatcher, so the
                    // dialog is built directly there or marshalled with Invoke from a worker
                    // thread.
                    Dispatcher mainWindowDispatcher = Application.Current.Dispatcher;
                    if (mainWindowDispatcher.CheckAccess()) // the calling thread owns the dispatcher
                    {
                        setProgressDialog();
                    }
                    else // the calling thread does not own the dispatcher
                    {
                        mainWindowDispatcher.Invoke(new System.Action(() =>
                        {
                            setProgressDialog();
                        }));
                    }
                }
                convertMediaDuration = new TimeSpan();
                // With the dialog flag set, Execute attaches FfmpegProcess_Exited, which deletes
                // the output if the dialog was closed before ffmpeg finished.
                await ExecuteAsync(options, isShowDialog);

                // Skipped when there is no current Application. pd.Close raises
                // ProgressDialog_Closed, which finds the process already exited and so kills
                // nothing.
                if (isShowDialog == true && Application.Current != null)
                {
                    Dispatcher mainWindowDispatcher = Application.Current.Dispatcher;
                    if (mainWindowDispatcher.CheckAccess()) // the calling thread owns the dispatcher
                    {
                        pd.Close();
                    }
                    else // the calling thread does not own the dispatcher
                    {
                        mainWindowDispatcher.Invoke(new System.Action(() =>
                        {
                            pd.Close();
                        }));
                    }
                }
            }
            catch(Exception e)
            {
                ErrorLogs.Write(e, "DogaRec.Common.FfmpegController.Convert", null);
            }
        }
        /// <summary>
        /// 変換
        /// </summary>
        /// <returns></returns>
        public void ConvertNoSync(string originalfile, string _outfile, string addOptions)
        {
            this.outfile = _outfile.Replace("/", "_");

            String options = "";
            options += " -y";
            options += " -i \"" + originalfile + "\"";
            if (addOptions != "")
            {
                options += " " + addOptions;
            }
            options += " \"" + this.outfile + "\"";

            this.convertMediaDuration = new TimeSpan();

            Execute(options);
        }

        /// <summary>
        /// Must run on the UI thread. Subscribing to Closed makes closing the dialog kill ffmpeg
        /// through ProgressDialog_Closed. Errors are logged rather than thrown, so the conversion
        /// still starts.
        /// </summary>
        private void setProgressDialog()
        {
            try
            {
                pd = new ProgressDialog();
                pd.Title = "変換中";//控えめに
                pd.TitleTextBlock.Text = "変換中";
                pd.ShowInTaskbar = false;
                pd.ProgressText.Text = Path.GetFileNameWithoutExtension(this.outfile) + "を変換中";
                pd.Closed += new EventHandler(ProgressDialog_Closed);
                pd.Show();
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "DogaRec.Common.FfmpegController.setProgressDialog", null);
            }
        }

        /// <summary>
        /// 動画スナップショットを切り出す
        /// </summary>
        /// <param name="originalfile"></param>
        /// <param name="imageFile"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="ss">スナップショットの時間。最初の開始時間からの経過時間を秒で指定する</param>
        public async Task MakeSnapShotAsync(string originalfile, string imageFile, string width, string height, string ss)
        {
            // Runs MakeSnapShot on the thread pool so the caller's thread is not held while ffmpeg
            // runs.
            await Task.Run(() =>
            {
                MakeSnapShot(originalfile, imageFile, width, height, ss);
            });
        }
        /// <summary>
        /// 動画スナップショットを切り出す
        /// </summary>
        /// <param name="originalfile"></param>
        /// <param name="imageFile"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="ss">スナップショットの時間。最初の開始時間からの経過時間を秒で指定する</param>
        public void MakeSnapShot(string originalfile, string imageFile, string width, string height, string ss)
        {
            // Writes one JPEG frame taken ss seconds into the video, scaled to width x height, and
            // blocks until ffmpeg exits; a missing source returns at once without logging.
            // Example: ss "12.5", width "320" and height "180" give -y -ss 12.5 -i "src" -f image2
            // -vcodec mjpeg -s 320x180 -vframes 1 "img.jpg".
            if (!File.Exists(originalfile)) { return; }

            try
            {
                var dirpath = System.IO.Path.GetDirectoryName(imageFile);
                // The folder is created only when neither a folder nor a file already has that
                // path, since CreateDirectory throws when a file of that name exists.
                if (!Directory.Exists(dirpath) && !File.Exists(dirpath))
                {
                    System.IO.Directory.CreateDirectory(dirpath);
                }

                string options = "";
                options += " -y";
                // Placing -ss before -i makes ffmpeg seek in the input before decoding, so earlier
                // frames need not be decoded.
                options += " -ss " + ss;
                options += " -i \"" + originalfile + "\"";
                options += " -f image2";
                options += " -vcodec mjpeg";
                options += " -s " + width + "x" + height;
                // -vframes 1 stops ffmpeg after the first output frame.
                options += " -vframes 1";
                options += " \"" + imageFile + "\"";

                this.Execute(options);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "DogaRec.Common.FfmpegController.MakeSnapShot", null);
            }

        }

        /// <summary>
        /// 動画トップ画を切り出す
        /// </summary>
        /// <param name="originalfile"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="ss">スナップショットの時間。最初の開始時間からの経過時間を秒で指定する</param>
        /// <returns></returns>
        public async Task MakeTopThumbnailAsync(string originalfile, string width, string height, string ss)
        {
            await Task.Run(() =>
            {
                MakeTopThumbnail(originalfile, width, height, ss);
            });
        }
        /// <summary>
        /// 動画トップ画を切り出す
        /// </summary>
        /// <param name="originalfile"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="ss">スナップショットの時間。最初の開始時間からの経過時間を秒で指定する</param>
        /// <returns></returns>
        public void MakeTopThumbnail(string originalfile, string width, string height, string ss)
        {
            // Stores the frame as a JPEG named after the video in an images folder beside it. For
            // example, C:\v\clip.mp4 gives clip.jpg inside C:\v\images.
            if (!File.Exists(originalfile)) { return; }

            try
            {
                var dirname = Path.GetDirectoryName(originalfile) + "\\images\\";
                var filename = Path.GetFileNameWithoutExtension(originalfile);
                if (!Directory.Exists(dirname))
                {
                    Directory.CreateDirectory(dirname);
                }

                MakeSnapShot(originalfile, dirname + "\\" + filename + ".jpg", width, height, ss);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "DogaRec.Common.FfmpegController.MakeTopThumbnail", null);
            }

        }

        /// <summary>
        /// 動画アップロード時、autotopimage以外の画像を切り出す
        /// </summary>
        /// <param name="originalfile"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="amount">0:切り出し無し、1以上:自動切り出、index以上:動画の時間、指定した数で切り出す</param>
        /// <returns></returns>
        public async Task MakeThumbnailAsync(string originalfile, string width, string height, int amount)
        {
            await Task.Run(() =>
            {
                MakeThumbnail(originalfile, width, height, amount);
            });
        }

        /// <summary>
        /// 動画アップロード時、autotopimage以外の画像を切り出す
        /// </summary>
        /// <param name="originalfile"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="amount">0:切り出し無し、1以上:自動切り出、n:動画の時間、指定した数で切り出す</param>
        /// <returns></returns>
        public void MakeThumbnail(string originalfile, string width, string height, int amount)
        {
            try
            {
                // Spreads amount frames evenly over the video. The whole-second interval is
                // duration / amount, and frame i is taken at i * interval. Example: a 100-second
                // video with amount 4 gives interval 25 and frames 01.jpg to 04.jpg at 25, 50, 75
                // and 100 seconds, in images\<name>\ beside the video. MakeSnapShot creates that
                // folder.
                var dirname = Path.GetDirectoryName(originalfile) + "\\images\\" + Path.GetFileNameWithoutExtension(originalfile) + "\\";
                var filename = Path.GetFileNameWithoutExtension(originalfile);

                MovieInfo mediainfo =  GetVideoInfo(originalfile);
                var duration = new TimeSpan();
                // When the duration text does not parse, duration stays zero, so every frame is
                // taken at second 0.
                TimeSpan.TryParse(mediainfo.duration, out duration);
                // Math.Truncate drops the fraction: 10 seconds with amount 3 gives 3, not 3.33.
                var interval_sec = Math.Truncate(duration.TotalSeconds / amount);

                var start = 0.0;
                for (var i = 1; i <= amount; i++)
                {
                    start += interval_sec;
                    // i.ToString("00") pads to two digits, so 1 becomes 01. start.ToString() has
                    // no fraction because the interval was truncated.
                    MakeSnapShot(originalfile, dirname + "\\" + i.ToString("00") + ".jpg", width, height, start.ToString());
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "DogaRec.Common.FfmpegController.MakeThumbnail", null);
            }
        }

        public async void MakeThumbnail2 (string originalfile, string width, string height, int amount)
        {
            // Lets a single ffmpeg run pick the frames with the fps filter instead of seeking once
            // per frame. Being async void, it returns to the caller at its first await, and its
            // end is seen only through ExecuteCompleted.
            if (!File.Exists(originalfile)) { return; }

            try
            {
                MovieInfo mediainfo = GetVideoInfo(originalfile);
                // Unlike MakeThumbnail, an unparsable duration throws here; the error is only
                // logged and no frames are written.
                var duration = TimeSpan.Parse(mediainfo.duration);
                // Example: amount 5 over 100 seconds gives 0.04 frames per second, one frame every
                // 25 seconds.
                var fps = ((amount - 1) / duration.TotalSeconds).ToString(); //切り出し数指定。idで何秒後か調整

                var dirname = Path.GetDirectoryName(originalfile) + "\\images\\" + Path.GetFileNameWithoutExtension(originalfile) + "\\";
                var filename = Path.GetFileNameWithoutExtension(originalfile);
                if (!Directory.Exists(dirname))
                {
                    Directory.CreateDirectory(dirname);
                }

                string options = "";
                options += " -y";
                options += " -i \"" + originalfile + "\"";
                options += " -f image2";
                options += " -vcodec mjpeg";
                options += " -s " + width + "x" + height;
                options += " -vf fps=" + fps;
                // %02d numbers the output files in sequence: <name>_01.jpg, <name>_02.jpg and so
                // on.
                options += " \"" + dirname + filename + "_%02d.jpg\"";

                await this.ExecuteAsync(options);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "DogaRec.Common.FfmpegController.MakeThumbnail2", null);
            }
        }

        /// <summary>
        /// 動画情報を取得する
        /// </summary>
        /// <param name="file">ファイルパス</param>
        /// <param name="authtoken">RADIKOダウンロード時</param>

        public MovieInfo GetVideoInfo(string file, bool withFileSize = false, string authtoken = "")
        {
            // Runs ffmpeg with an input and no output, waits for it, and scrapes the stream
            // description ffmpeg prints to standard error. Each field comes from the first match
            // of its pattern in that text. A failure to start ffmpeg is logged, and the patterns
            // then run on an empty string, leaving the fields empty.
            var outstring = "";
            MovieInfo rtn = new MovieInfo() { };

            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo()
                {
                    RedirectStandardInput = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true, //2021-07-15
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    FileName = pathFfmpeg
                };

                string option = "";
                // The whitelist lets the input be a network URL or playlist as well as a local
                // file.
                option += "-protocol_whitelist \"file,http,https,tls,rtp,tcp,udp,crypto,ALL\"";
                if (!String.IsNullOrEmpty(authtoken))
                {
                    // A non-empty token is sent as an HTTP request header with the input request.
                    option += " -headers \"X-Radiko-AuthToken:" + authtoken + "\"";
                }
                option += " -i \"" + file + "\"";

                processInfo.Arguments = option;

                using (Process process = Process.Start(processInfo))
                {
                    // Reading standard error to the end before WaitForExit keeps ffmpeg from
                    // blocking on a full error pipe.
                    outstring = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                }
                rtn.file = file;
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "DogaRec.Common.FfmpegController.GetVideoInfo", null);
            }

            // An unmatched pattern yields a group whose Value is empty rather than a null group.
            // Each check below therefore passes and stores empty text.
            Regex RegDuration = new Regex("Duration: (([0-9]*):([0-9]*):([0-9]*))", RegexOptions.IgnoreCase);
            Match matchDuration = RegDuration.Match(outstring);
            if (matchDuration.Groups[1] != null)
            {
                rtn.duration = matchDuration.Groups[1].Value;
            }
            // Takes the text up to the first comma after "start: ". For example, "start: 0.000000,
            // bitrate: 1051 kb/s" gives "0.000000".
            Regex RegStart = new Regex(@"start: (.*?),.*", RegexOptions.IgnoreCase);
            Match matchStart = RegStart.Match(outstring);
            if (matchStart.Groups[1] != null)
            {
                rtn.start = matchStart.Groups[1].Value;
            }
            // With Multiline, "(.*)" takes the rest of that line only, for example "1051 kb/s".
            Regex RegBitrate = new Regex(@"bitrate: (.*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            Match matchBitrate = RegBitrate.Match(outstring);
            if (matchBitrate.Groups[1] != null)
            {
                rtn.bitrate = matchBitrate.Groups[1].Value;
            }
            // Only the first Audio line is kept, so later audio streams are not described.
            Regex RegAudio = new Regex(@"Audio: (.*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            Match matchAudio = RegAudio.Match(outstring);
            if (matchAudio.Groups[1] != null)
            {
                rtn.audio = matchAudio.Groups[1].Value;
            }
            Regex RegVideo = new Regex(@"Video: (.*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            Match matchVideo = RegVideo.Match(outstring);
            if (matchVideo.Groups[1] != null)
            {
                rtn.video = matchVideo.Groups[1].Value;
            }
            // Takes the first digits-x-digits pair in the video line whose width does not start
            // with 0, so a codec tag such as 0x31637661 is skipped; an unparseable match leaves
            // width and height at 0 through the empty catch.
            Regex RegWxH = new Regex(@"([1-9][0-9]*)x([0-9]*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            // Searches only the video line saved above, so sizes mentioned elsewhere in the output
            // are not picked up.
            Match matchWxH = RegWxH.Match(rtn.video);
            try
            {
                if (matchWxH.Groups[1] != null)
                {
                    rtn.width = int.Parse(matchWxH.Groups[1].Value);
                }
                if (matchWxH.Groups[2] != null)
                {
                    rtn.height = int.Parse(matchWxH.Groups[2].Value);
                }
            }
            catch { }

            try
            {
                if (withFileSize)
                {
                    var finfo = new FileInfo(file);
                    // Bytes become mebibytes rounded to two places, halves away from zero;
                    // 1,572,864 bytes gives "1.5MB". A missing file makes FileInfo.Length throw,
                    // which leaves size unset.
                    rtn.size = Math.Round(finfo.Length / 1024.0 / 1024.0, 2, MidpointRounding.AwayFromZero) + "MB";
                }
            }
            catch { }
            return rtn;
        }

        /// <summary>
        /// 複数の音声ファイルを結合する
        /// </summary>
        public void ConcatAudio(string outFileName, List<string> pathList)
        {
            // Joins the files in pathList, in order, into outFileName with ffmpeg's concat
            // demuxer, putting three seconds of silence between neighbours, and blocks while it
            // runs. An empty list does nothing. Example: [a.m4a, b.m4a] gives the list file 'a',
            // file 'silence3.flv', file 'b'.
            if (pathList.Count > 0) {
                try
                {
                    // 殺風景用音声ファイルを作り、下記の間に挿入
                    var silenceFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DogaRec\\silence3.flv");
                    // The silence clip is made once and kept under local application data for
                    // later calls. aevalsrc=0|0 generates two silent channels, and d=3 limits the
                    // clip to three seconds.
                    if (!File.Exists(silenceFile))
                    {
                        if (!Directory.Exists(Path.GetDirectoryName(silenceFile)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(silenceFile));
                        }
                        //無音3秒のファイルを作る
                        var preOption = "-f lavfi -i \"aevalsrc=0|0:d=3\" -acodec aac -y \"" + silenceFile + "\"";
                        Execute(preOption);
                    }

                    //一時ファイルリスト先
                    var tempfilepath = Path.GetTempPath() + "DogaRec\\" + Path.GetFileNameWithoutExtension(pathList[0]) + ".txt";

                    //結合する一時ファイルを作る
                    var concat_txt = new StringBuilder();
                    foreach (var path in pathList)
                    {
                        // Silence goes before every entry except the first, and only when the clip
                        // exists. If making the silence failed, the files are joined back to back.
                        if (concat_txt.Length > 0 && File.Exists(silenceFile))
                        {
                            // Backslashes become forward slashes, which Windows also accepts as
                            // path separators.
                            concat_txt.Append("file '" + silenceFile.Replace('\\', '/') + "'" + Environment.NewLine);
                        }
                        concat_txt.Append("file '" + path.Replace('\\', '/') + "'" + Environment.NewLine);
                    }
                    if (!Directory.Exists(Path.GetDirectoryName(tempfilepath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(tempfilepath));
                    }
                    using (var writer = new StreamWriter(tempfilepath))
                    {
                        // TrimEnd drops the last newline, since WriteLine adds its own.
                        writer.WriteLine(concat_txt.ToString().TrimEnd());
                    }

                    //--合成 オプション
                    string option = "";
                    option += " -y";
                    option += " -f concat";
                    // -safe 0 allows absolute paths in the list, and -c copy joins the streams
                    // without re-encoding.
                    option += " -safe 0";
                    option += " -i \"" + tempfilepath + "\"";
                    option += " -c copy";
                    option += " \"" + outFileName + "\"";

                    Execute(option);

                    //一時ファイルを削除する
                    Class.Delete.File(tempfilepath);
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "DogaRec.Common.FfmpegController.ConcatAudio", null);
                }
            }
        }

        /// <summary>
        /// Ffmpeg実行（非同期）
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public async Task ExecuteAsync(string option, bool isShowDialog = false, int durationSec =0)
        {
            // Runs Execute on the thread pool. The task completes when ffmpeg exits, not when a
            // durationSec timer raises ExecuteCompleted.
            await Task.Run(() =>
            {
                Execute(option, isShowDialog, durationSec);
            });
        }
        /// <summary>
        /// Ffmpeg実行
        /// </summary>
        public void Execute(string option, bool isShowDialog = false, int durationSec = 0)
        {
            // Starts ffmpeg with the given arguments and blocks until it exits. Standard error is
            // read through events and parsed for progress, and standard input stays open so
            // StopProcess can ask ffmpeg to quit. Errors are logged, not thrown, so callers see a
            // failure through ExitCode or a missing output, as FixFile does.
            if (!File.Exists(pathFfmpeg))
            {
                // In this case neither Exited nor ExecuteCompleted fires, and ffmpegProcess still
                // refers to the previous run.
                System.Console.WriteLine("Ffmpegが見つかりませんでした。<Error:Convert>");
                return;
            }

            try
            {
                // Use ProcessStartInfo class
                ffmpegProcess.Dispose();
                // Each run gets a fresh Process, so its Exited and data handlers are attached only
                // to that run.
                ffmpegProcess = new Process();
                ffmpegProcess.StartInfo.CreateNoWindow = true;
                ffmpegProcess.StartInfo.UseShellExecute = false;
                ffmpegProcess.StartInfo.FileName = pathFfmpeg;
                ffmpegProcess.StartInfo.Arguments = option;
                // Without EnableRaisingEvents, Exited never fires, and neither the output cleanup
                // nor ExecuteCompleted would happen.
                ffmpegProcess.EnableRaisingEvents = true;
                ffmpegProcess.StartInfo.RedirectStandardError = true;//エラー出力をリダイレクト 変換情報をデータイベントで取得
                ffmpegProcess.StartInfo.RedirectStandardInput = true;//2021-07-15 SdtInを開く。終了時にqを渡せるように

                // Dialog runs go through FfmpegProcess_Exited, which may delete the output after a
                // cancel. Other runs only raise ExecuteCompleted, so a stopped recording keeps its
                // file.
                if (isShowDialog == true)
                {
                    ffmpegProcess.Exited += new EventHandler(FfmpegProcess_Exited);
                }
                else
                {
                    this.ffmpegProcess.Exited += (object s, EventArgs e) =>
                    {
                        OnExecuteCompleted(new EventArgs());
                    };
                }
                ffmpegProcess.ErrorDataReceived += new DataReceivedEventHandler(ffmpegProcessOutputDataReceived);

                ffmpegProcess.Start();
                // BeginErrorReadLine must follow Start. From then on, each line of standard error
                // arrives in ffmpegProcessOutputDataReceived on a worker thread.
                ffmpegProcess.BeginErrorReadLine();

                //2021-07-15  時間指定
                if (durationSec > 0)
                {
                    // Example: durationSec 60 gives an interval of 60000 ms. The timer only raises
                    // ExecuteCompleted and does not itself stop ffmpeg.
                    endTimer.Interval = durationSec * 1000;
                    endTimer.AutoReset = false;
                    // The handler is detached first, so reusing the instance keeps a single handler
                    // and raises completion once.
                    endTimer.Elapsed -= new ElapsedEventHandler(EndTimer_Elapsed);
                    endTimer.Elapsed += new ElapsedEventHandler(EndTimer_Elapsed);
                    endTimer.Start();
                }

                // Blocks the calling thread for the whole run; ExecuteAsync and the other Async
                // wrappers move this wait off the caller's thread.
                ffmpegProcess.WaitForExit();
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "DogaRec.Common.FfmpegController.Execute", null);
            }
        }

        private void EndTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers raises Elapsed on a thread-pool thread, so ExecuteCompleted handlers
            // receive this call off the UI thread.
            endTimer.Stop();
            OnExecuteCompleted(new EventArgs());
        }

        public void StopProcess(bool showDialog = false)
        {
            // Marks the run cancelled, so a DesktopCapture countdown ends without starting ffmpeg
            // and a dialog run's output is deleted on exit. Sending q on standard input makes a
            // running ffmpeg finish and close its output instead of being killed. Errors, such as
            // a process that was never started, are swallowed.
            isCanceled = true;
            this.endTimer.Stop();
            if (ffmpegProcess != null)
            {
                try
                {
                    if (!ffmpegProcess.HasExited)
                    {
                        ffmpegProcess.StandardInput.Write("q");
                        ffmpegProcess.StandardInput.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void ffmpegProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Called once per line of ffmpeg's standard error. A Duration line sets the 100% mark.
            // A progress line is split into size, time, bitrate and speed, and its time goes to
            // the dialog on the UI thread or, when there is no dialog, out through
            // ProgressChanged.
            try
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    // Example: "  Duration: 00:06:52.40, start: 0.000000, bitrate: 1051 kb/s"
                    // gives 00:06:52.40. A later Duration line that parses replaces the value.
                    Regex dr = new Regex(@"Duration:(?<duration>.*?),", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (dr.IsMatch(e.Data))
                    {
                        var m = dr.Match(e.Data);
                        TimeSpan ts;
                        TimeSpan.TryParse(m.Groups["duration"].Value.Trim(), out ts);
                        if (TimeSpan.TryParse(m.Groups["duration"].Value.Trim(), out ts))
                        {
                            this.convertMediaDuration = ts;
                        }
                    }
                    //size=   52954kB time=00:06:52.40 bitrate=1051.0kbits/s speed=2.24x
                    string s = "";
                    string t = "";
                    string br = "";
                    string sp = "";
                    // Each group lazily takes text up to the next keyword, and Trim removes
                    // ffmpeg's padding, so "size=   52954kB" gives "52954kB".
                    Regex re = new Regex(@"size=(?<size>.*?)time=(?<time>.*?)bitrate=(?<bitrate>.*?)speed=(?<speed>.*?)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (re.IsMatch(e.Data))
                    {
                        var m = re.Match(e.Data);

                        s = m.Groups["size"].Value.Trim();
                        t = m.Groups["time"].Value.Trim();
                        br = m.Groups["bitrate"].Value.Trim();
                        sp = m.Groups["speed"].Value.Trim();

                        TimeSpan timeTS = new TimeSpan();
                        // Lines whose time does not parse as a time span, such as "N/A", are
                        // ignored.
                        if (TimeSpan.TryParse(t, out timeTS))
                        {
                            // The example line above gives "Speed:2.24x | BitRate:1051.0kbits/s |
                            // Size:52954kB".
                            string progressInfo = "Speed:" + sp + " | BitRate:" + br + " | Size:" + s;

                            if (Application.Current != null)
                            {
                                Dispatcher mainWindowDispatcher = Application.Current.Dispatcher;
                                if (pd != null)
                                {
                                    if (mainWindowDispatcher.CheckAccess()) // the calling thread owns the dispatcher
                                    {
                                        ProgressDialog_StatusChanged(convertMediaDuration, timeTS, progressInfo);
                                    }
                                    else // the calling thread does not own the dispatcher
                                    {
                                        mainWindowDispatcher.Invoke(new System.Action(() =>
                                        {
                                            ProgressDialog_StatusChanged(convertMediaDuration, timeTS, progressInfo);
                                        }));
                                    }
                                }
                                else
                                {
                                    // Both branches raise ProgressChanged on the current thread,
                                    // so subscribers run on the output reader thread and must
                                    // marshal any WPF work themselves.
                                    if (mainWindowDispatcher.CheckAccess()) // the calling thread owns the dispatcher
                                    {
                                        ProgressChanged?.Invoke(timeTS);
                                    }
                                    else // the calling thread does not own the dispatcher
                                    {
                                        ProgressChanged?.Invoke(timeTS);
                                    }
                                    
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.Common.FfmpegController.ffmpegProcessOutputDataReceived", null);
            }
        }
        private void ProgressDialog_StatusChanged(TimeSpan duration, TimeSpan time, string progressInfo)
        {
            // Shows progress in ticks. With duration 00:06:52.40 and time 00:03:26.20, the bar is
            // half full and the text reads 50%. The first update also turns off the indeterminate
            // animation.
            if (pd != null)
            {
                try
                {
                    pd.ProgressBar.IsIndeterminate = false;
                    pd.ProgressBar.Maximum = duration.Ticks;
                    pd.ProgressBar.Value = time.Ticks;

                    pd.PercentageTextBlock.Text = Math.Floor(((double)time.Ticks / (double)this.convertMediaDuration.Ticks) * 100).ToString() + "%";
                    pd.ProgressInfosTextBlock.Text = progressInfo;
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "DogaRec.Common.FfmpegController.ProgressDialog_StatusChanged", null);
                }
            }
        }

        private void ProgressDialog_Closed(object sender, System.EventArgs e)
        {
            // Runs whenever the dialog closes, whether the user closed it or Convert closed it
            // after ffmpeg finished. It marks the run cancelled and, if ffmpeg is still running,
            // ends it at once with Kill rather than the q that StopProcess sends.
            isCanceled = true;
            if (ffmpegProcess != null)
            {
                try
                {
                    if (!ffmpegProcess.HasExited)
                    {
                        ffmpegProcess.Kill();
                        ffmpegProcess.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "DogaRec.Common.FfmpegController. ProgressDialog_Closed", null);
                }
            }
        }

        // ffmpeg終了時の処理
        private void FfmpegProcess_Exited(object sender, EventArgs e)
        {
            // キャンセルしていたら出力ファイルを削除する
            try
            {
                // Attached only for dialog runs. Deletes outfile when the run was cancelled,
                // ignores a failed delete, and raises ExecuteCompleted in every case.
                if (isCanceled && !String.IsNullOrEmpty(this.outfile))
                {
                    System.IO.File.Delete(this.outfile);
                }
            }
            catch { }

            OnExecuteCompleted(new EventArgs());
        }

        /// <summary>
        /// moovやmdatの関係でMP4が変(遅い・セークできない)くなってるのを修正する
        /// </summary>
        /// <param name="filepath"></param>
        public void FixFile(string filepath) {
            // Remuxes the file in place and blocks until ffmpeg exits. The file is renamed to
            // temp<ext> in the same folder, ffmpeg copies its streams into a new file under the
            // original name, and the temp copy is removed on success. Example: D:\rec\a.mp4 moves
            // to D:\rec\temp.mp4 and is rewritten as D:\rec\a.mp4.
            var dirname = System.IO.Path.GetDirectoryName(filepath);
            var ext = System.IO.Path.GetExtension(filepath);
            var temppath = dirname + "\\temp" + ext;
            var option = "-i \"" + temppath + "\" -c copy -y \"" + filepath + "\"";

            if (File.Exists(filepath))
            {
                File.Move(filepath, temppath);
                this.Execute(option);
                // The original is put back when ffmpeg is missing or fails, so no recording is lost.
                if (File.Exists(filepath) && ffmpegProcess.ExitCode == 0)
                {
                    File.Delete(temppath);
                }
                else
                {
                    File.Delete(filepath);
                    File.Move(temppath, filepath);
                }
            }
        }

        /// <summary>
        /// デスクトップ録画（非同期）※１行
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="offset_y"></param>
        /// <param name="offset_x"></param>
        /// <param name="durationSec">キャプチャ秒数（０で無限）2021-07-15</param>
        /// <param name="startWait">キャプチャ開始までの待機秒数。I/Oデバイスからの入力データの読み込み初期化を待つ。ffmepegが終了するまでは次の処理に入らない。</param>
        public async void DesktopCapture(string filename, int width,int height, double offset_y, double offset_x, int durationSec = 0, int startWait = 0)
        {
            //screen-capture-recorder用
            var regedit = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\screen-capture-recorder");
            // Records the desktop through DirectShow. The capture region is written to the current
            // user's registry key for the device named in -i, with offsets truncated to whole
            // pixels (100.7 becomes 100). Audio comes from the second named device. Being async
            // void, the method returns at its first await, and the end arrives through
            // ExecuteCompleted.
            regedit.SetValue("capture_width", width);
            regedit.SetValue("capture_height", height);
            regedit.SetValue("start_x", (int)offset_x);
            regedit.SetValue("start_y", (int)offset_y);
            regedit.SetValue("default_max_fps", 29.97);
            regedit.SetValue("capture_mouse_default_1", 0);
            regedit.Close();

            // Reset before the countdown, so a StopProcess call during the countdown is still seen
            // by the check before ffmpeg starts.
            isCanceled = false;
            this.outfile = filename.Replace("/", "_");

            String option = "";
            option += " -y";
            option += " -rtbufsize 100M";//コマンドの冒頭に
            option += " -f dshow";
            option += " -i video=\"screen-capture-recorder\":audio=\"virtual-audio-capturer\"";//入力デバイス genericとは互換性がないので一応分ける
            option += " -vcodec libx264";
            option += " -tune zerolatency";
            option += " -pix_fmt yuv420p";//4:2:2、4:4:4とかにすると非対応プレーヤーが出てくるので4:2:0にする
            option += " -vf \"scale =trunc(iw/2)*2:trunc(ih/2)*2\"";//-pix_fmt yuv420pのエラーで停止するのを防止するためwigth heightを偶数にする
            option += " -show_region 0";
            option += " -draw_mouse 0";
            option += " \"" + this.outfile + "\"";

            //カウントダウン
            if (startWait > 0)
            {
                TimeSpan time;
                // Example: startWait 3 raises ProgressChanged with -3, -2 and -1 seconds, one
                // second apart, then 0 just before ffmpeg starts.
                for (int i = 0; i < startWait; i++)
                {
                    time = TimeSpan.FromSeconds(i - startWait);
                    ProgressChanged(time);
                    await Task.Delay(1000);//1秒待つ
                }
                time = TimeSpan.FromSeconds(0);
                ProgressChanged(time);
            }

            if (isCanceled == false)
            {
                // Without a dialog, Execute raises ExecuteCompleted on exit and never deletes the
                // recording, even after StopProcess.
                await ExecuteAsync(option, false, durationSec);
            }
        }
        /// <summary>
        /// デスクトップ録画（非同期）※１行
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="video_size"></param>
        /// <param name="offset_y"></param>
        /// <param name="offset_x"></param>
        /// <param name="durationSec">キャプチャ秒数（０で無限）2021-07-15</param>
        /// <param name="startWait">キャプチャ開始までの待機秒数。I/Oデバイスからの入力データの読み込み初期化を待つ。ffmepegが終了するまでは次の処理に入らない。</param>
        public async void DesktopCaptureGdigrab(string filename, string video_size, string offset_y, string offset_x, int durationSec = 0, int startWait = 0)
        {
            // Same flow as DesktopCapture, but video comes from the gdigrab desktop device and
            // audio from a second DirectShow input. Size and offsets are passed as text, for
            // example "1280x720", "0" and "0". The wait is a single delay with no ProgressChanged
            // countdown, and isCanceled is checked after it.
            isCanceled = false;
            this.outfile = filename.Replace("/", "_");

            String option = "";
            option += " -y";
            option += " -rtbufsize 100M";//コマンドの冒頭に
            // Size, offset, region and mouse are gdigrab input options and must come before its -i.
            option += " -video_size " + video_size;
            option += " -offset_x " + offset_x;
            option += " -offset_y " + offset_y;
            option += " -show_region 0";
            option += " -draw_mouse 0";
            option += " -f gdigrab";
            option += " -i desktop";
            // This second input supplies the audio, and ffmpeg combines both inputs into the
            // single output file.
            option += " -f dshow";
            option += " -i audio=\"virtual-audio-capturer\"";
            option += " -vcodec libx264";
            option += " -tune zerolatency";
            option += " -pix_fmt yuv420p";
            option += " \"" + this.outfile + "\"";


            //カウントダウン
            if (startWait > 0)
            {
                await Task.Delay(startWait * 1000);
            }

            if (isCanceled == false)
            {
                await ExecuteAsync(option, false, durationSec);
            }
        }
    }
}
