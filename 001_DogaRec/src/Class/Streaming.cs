/*
 * Records a stream to an .mp4 or .m4a file by running ffmpeg as a child process and relaying its
 * status. Download chooses the music or video path from MediaType; each builds an ffmpeg command
 * with a cleaned, shortened title and passes it to RecProcessStart, which blocks until ffmpeg
 * exits. Status lines from ffmpeg are parsed by RecProcessOutputDataReceived and raised through
 * DownloadprogressChanged, which also carries the final finished or Canceled report. StopDownload
 * marks the run as stopped and asks ffmpeg to quit through its standard input. The current item,
 * save folder and process sit in fields that these steps share.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.IO;


namespace DogaRec.Class
{
    class Streaming
    {
        /// <summary>
        /// Listeners get the item, a status text, a task name ("download", "finished" or "Canceled"
        /// here), a progress value where -1 means unknown and 100 means done, two size texts, a
        /// time text and the save folder.
        /// </summary>
        public delegate void DownloadprogressEventHandler(VideoInfos videoinfos, string allinfo, string taskname, double progress, string maxSize, string downloadedSize, string eta, string saveDirectory);
        public event DownloadprogressEventHandler DownloadprogressChanged;
        /// <summary>
        /// One process object per instance; RecProcessStart configures and starts it, and
        /// StopDownload writes to its input.
        /// </summary>
        Process RecProcess = new Process();
        string PathFileDirectory = "";
        VideoInfos videoinfos = new VideoInfos();

        /// <summary>
        /// Set by StopDownload; nothing in this class sets it back to false.
        /// </summary>
        bool isRecordCanceled = false;

        /// <summary>
        /// As async void it cannot be awaited and its errors do not reach the caller, so the
        /// outcome is known only through DownloadprogressChanged.
        /// </summary>
        public async void DownloadTaskAsync(VideoInfos videoinfos, string pathDownload, string metaOption = "")
        {
            await Task.Run(() => Download(videoinfos, pathDownload, metaOption = ""));
        }

        public void Download(VideoInfos videoinfos, string pathDownload, string metaOption = "")
        {
            // Kept in a field because the process event handlers receive no item and report this
            // one.
            this.videoinfos = videoinfos;
            //check
            if (videoinfos.MediaType == "music")
            {
                DownloadMusic(videoinfos, pathDownload, metaOption);
            }
            else
            {
                DownloadVideo(videoinfos, pathDownload, metaOption);
            }
        }

        public void DownloadVideo(VideoInfos videoinfos, string pathDownload, string metaOption = "")
        {
            try
            {
                // Full-width and ASCII spaces are removed after escaping, and a title of 50 or
                // more characters keeps its first 49, so a 60-character title becomes 49.
                var title = SpecialChars.EscapeTitleString(videoinfos.Title).Replace("　", "").Replace(" ", "");
                if(title.Length >= 50)
                {
                    title = title.Substring(0, 49);
                }
                // Built with "/" as separator, e.g. folder "/tmp/out" and title "abc" give
                // "/tmp/out/abc.mp4".
                var path = pathDownload + "/" + title + ".mp4";

                // -y lets ffmpeg overwrite an existing file and -c copy keeps the streams without
                // re-encoding; the URL goes through QuoteArgument so quotes and backslashes stay
                // inside one argument.
                var option = " -y -c copy \"" + path + "\" -i " + YouTubeDL.QuoteArgument(videoinfos.VideoUrl);

                // Kept for the event arguments, including the Canceled report from the catch block
                // below.
                PathFileDirectory = pathDownload;

                // Creates the output folder, with any missing parents, before ffmpeg is started.
                var directory = Path.GetDirectoryName(path);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                RecProcessStart(option);
            }
            catch (Exception ex)
            {
                string errmsg = ex.Source;
                // A failure while preparing is reported as Canceled with progress 0; the exception
                // itself is not passed on.
                DownloadprogressChanged?.Invoke(videoinfos, "Canceled", "Canceled", 0, "", "", "", PathFileDirectory);
            }
        }

        public void DownloadMusic(VideoInfos videoinfos, string pathDownload, string metaOption = "")
        {
            try
            {
                var title = SpecialChars.EscapeTitleString(videoinfos.Title).Replace("　", "").Replace(" ", "");
                if (title.Length >= 50)
                {
                    title = title.Substring(0, 49);
                }
                var path = pathDownload + "/" + title + ".m4a";
                // -vn drops the video stream, so only audio is written to the .m4a file.
                var option = " -y -vn \"" + path + "\" -i " + YouTubeDL.QuoteArgument(videoinfos.VideoUrl);

                PathFileDirectory = pathDownload;

                var directory = Path.GetDirectoryName(path);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                RecProcessStart(option);
            }
            catch (Exception ex)
            {
                string errmsg = ex.Source;
                DownloadprogressChanged?.Invoke(videoinfos, "Canceled", "Canceled", 0, "", "", "", PathFileDirectory);
            }
        }

        void RecProcessStart(string option)
        {
            FfmpegController ffmpeg = new FfmpegController();
            // Without the ffmpeg binary the run ends at once with a Canceled report.
            if (!File.Exists(ffmpeg.pathFfmpeg))
            {
                DownloadprogressChanged?.Invoke(videoinfos, "Canceled", "Canceled", 0, "", "", "", PathFileDirectory);
                return;
            }
            try
            {
                RecProcess.StartInfo.CreateNoWindow = true;
                RecProcess.StartInfo.UseShellExecute = false;
                RecProcess.StartInfo.RedirectStandardOutput = true;//出力結果をProcessへ
                RecProcess.StartInfo.RedirectStandardError = true;//出力結果をProcessへ
                // Input is redirected so StopDownload can send "q"; both outputs are redirected so
                // their lines reach the handlers below.
                RecProcess.StartInfo.RedirectStandardInput = true;
                RecProcess.EnableRaisingEvents = true;
                RecProcess.OutputDataReceived += new DataReceivedEventHandler(RecProcessOutputDataReceived);
                RecProcess.ErrorDataReceived += new DataReceivedEventHandler(RecProcessErrorDataReceived);
                // So each stderr line goes to both handlers, and the first of them does nothing.
                RecProcess.ErrorDataReceived += new DataReceivedEventHandler(RecProcessOutputDataReceived);//ffmpeg status message is contain error

                RecProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                RecProcess.StartInfo.FileName = ffmpeg.pathFfmpeg;
                RecProcess.StartInfo.Arguments = option;
                RecProcess.Start();

                // Line reading must begin after Start; it keeps both pipes drained while
                // WaitForExit blocks this thread.
                RecProcess.BeginOutputReadLine();
                RecProcess.BeginErrorReadLine();

                // Blocks until ffmpeg exits, so the calling thread stays busy for the whole
                // recording.
                RecProcess.WaitForExit();

                // A failed converter leaves no valid file, so it is reported like a cancel.
                if (isRecordCanceled || RecProcess.ExitCode != 0)
                {
                    DownloadprogressChanged?.Invoke(videoinfos, "Canceled", "Canceled", 0, "", "", "", PathFileDirectory);
                }
                else
                {
                    // Only an exit code of 0 with no stop request reaches this finished report
                    // with progress 100.
                    DownloadprogressChanged?.Invoke(videoinfos, "finished", "finished", 100, "", "", "", PathFileDirectory);
                }
                RecProcess.Dispose();
            }
            catch (Exception ex)
            {
                string errmsg = ex.Source;
                DownloadprogressChanged?.Invoke(videoinfos, "Canceled", "Canceled", 0, "", "", "", PathFileDirectory);
            }
        }

        void RecProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null Data marks the end of the stream and an empty line carries no status, so both
            // are ignored.
            if (string.IsNullOrEmpty(e.Data)) return;

            string taskname = "";
            double progress = 0;
            string filesize = "";
            string downloadSize = "";
            string eta = "";

            try
            {
                //stateをよむ
                Regex reg = new Regex("size=(?<size>.*?)time=(?<time>.*?)bitrate=(?<bitrate>.*?)speed=(?<speed>.*?)$", RegexOptions.Singleline | RegexOptions.RightToLeft);
                // Matches ffmpeg status lines such as "size=    1024kB time=00:00:10.00 bitrate=
                // 838.9kbits/s speed=1.0x"; RightToLeft searches from the line end.
                if (reg.IsMatch(e.Data))
                {
                    Match match = reg.Match(e.Data);
                    taskname = "download";
                    // A recording has no known total, so progress is -1, filesize and eta stay
                    // empty and only the size so far, e.g. "1024kB", is sent.
                    progress = -1;
                    if (match.Groups["size"] != null)
                    {
                        downloadSize = match.Groups["size"].Value.Trim();
                    }
                    eta = "";
                    DownloadprogressChanged?.Invoke(videoinfos, taskname, taskname, progress, filesize, downloadSize, eta, PathFileDirectory);
                }
            }
            catch (Exception ex)
            {
                // Errors while parsing one line are swallowed so they cannot stop the reading of
                // later lines.
                string errmsg = ex.Source;
            }
        }

        /// <summary>
        /// Left empty; the same stderr lines are handled by RecProcessOutputDataReceived.
        /// </summary>
        void RecProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        public void StopDownload()
        {
            // Set before the quit request so that RecProcessStart, woken by the exit, reports
            // Canceled instead of finished.
            isRecordCanceled = true;
            try
            {
                if (RecProcess != null && !RecProcess.HasExited)
                {
                    // ffmpeg stops when it reads "q" on standard input, letting it close the
                    // output file; closing the input sends the key.
                    RecProcess.StandardInput.Write("q");
                    RecProcess.StandardInput.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are ignored, e.g. HasExited throws for a process that was never started.
                string errmsg = ex.Source;
            }
        }
    }
}
