/*
 * Records a stream to a file by running ffmpeg on the URL in a VideoInfos, and reports each stage
 * through DownloadprogressChanged. Download chooses an audio-only .m4a for MediaType "MUSIC" and a
 * stream-copied .mp4 for anything else. Both paths build the output file name, create its
 * directory and hand an argument string to RecProcessStart. RecProcessStart runs ffmpeg
 * synchronously, turns its status lines into progress events, and raises either "finished" or
 * "Canceled" as its last event. StopDownload, called from another thread, asks the running ffmpeg
 * to quit. One instance holds a single Process and the VideoInfos from the last call.
 */
using DogaRec.Share;
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;
using DogaRec.UI;
using System.Timers;

namespace DogaRec.Video
{
    class Stream
    {
        /// <summary>
        /// The progress argument is -1 while recording (unknown), 0 on cancel or failure, and 100
        /// on finish. Status-line events come from the Process read callbacks, not from the
        /// caller's thread.
        /// </summary>
        public event DownloadprogressEventHandler DownloadprogressChanged;
        public delegate void DownloadprogressEventHandler(VideoDownloader.VideoInfos videoinfos, 
                                                         string allinfo, string taskname, double progress, 
                                                         string maxSize, string downloadedSize, 
                                                         string eta, string saveDirectory);

        string mmsUrl = "";
        string title = "";
        Process RecProcess = new Process();
        string PathFileDirectory = "";

        VideoDownloader.VideoInfos videoinfos = new VideoDownloader.VideoInfos();
        bool isVideoInfos = false;
        bool isRecordCanceled = false;

        /// <summary>
        /// Because this method returns void, the caller cannot await it. The final "finished" or
        /// "Canceled" event is the only end signal.
        /// </summary>
        public async void DownloadTaskAsync(VideoDownloader.VideoInfos videoinfos, string pathDownload, string metaOption = "")
        {
            await Task.Run(() => this.Download(videoinfos, pathDownload, metaOption));
        }

        public void Download(VideoDownloader.VideoInfos videoinfos, string pathDownload, string metaOption = "")
        {
            this.videoinfos = videoinfos;

            if (videoinfos.MediaType == "MUSIC")
            {
                DownloadMusic(videoinfos, pathDownload, metaOption);
            }
            else
            {
                DownloadVideo(videoinfos, pathDownload, metaOption);
            }
        }

        public void DownloadVideo(VideoDownloader.VideoInfos videoinfos, string pathDownload, string metaOption = "")
        {
            try
            {
                // Removes full-width and ASCII spaces from the escaped title, then cuts any title
                // of 50 or more characters to 49. For example, 60 characters become 49, exactly 50
                // become 49, and 49 stay as they are.
                string title = Share.SpecialChars.EscapeTitleString(videoinfos.Title).Replace("　", "").Replace(" ", "");
                if (title.Length >= 50)
                {
                    title = title.Substring(0, 49);
                }

                string pathTempfile = pathDownload + @"\" + title + @".mp4";
                // -c copy remuxes the streams without re-encoding, and -y lets ffmpeg overwrite an
                // existing file with the same name.
                string ffmpegOption = @" -i " + QuoteUrl(videoinfos.VideoUrl) + @" -y -c copy " + "\"" + pathTempfile + "\"";

                // Stored in a field so that every later event, including failure events raised
                // from RecProcessStart, reports this save directory.
                PathFileDirectory = pathDownload;

                // 出力先のディレクトリがなければ作成する
                string pathDir = System.IO.Path.GetDirectoryName(pathTempfile);
                if (!System.IO.Directory.Exists(pathDir))
                {
                    System.IO.Directory.CreateDirectory(pathDir);
                }

                RecProcessStart(ffmpegOption);
            }
            catch (Exception ex)
            {
                Common.ErrorLogs.Write(ex, "Stream.DownloadVideo");
                DownloadprogressChanged?.Invoke(videoinfos, "Canceled", "Canceled", 0, "", "", "", PathFileDirectory);
            }
        }

        public void DownloadMusic(VideoDownloader.VideoInfos videoinfos, string pathDownload, string metaOption = "")
        {
            try
            {
                string title = Share.SpecialChars.EscapeTitleString(videoinfos.Title).Replace("　", "").Replace(" ", "");
                if (title.Length >= 50)
                {
                    title = title.Substring(0, 49);
                }

                string pathTempfile = pathDownload + @"\" + title + @".m4a";
                // -vn drops the video stream. There is no -c copy here, so ffmpeg picks the audio
                // encoding that suits the .m4a output.
                string ffmpegOption = @" -i " + QuoteUrl(videoinfos.VideoUrl) + @" -y -vn " + "\"" + pathTempfile + "\"";

                PathFileDirectory = pathDownload;

                // 出力先のディレクトリがなければ作成する
                string pathDir = System.IO.Path.GetDirectoryName(pathTempfile);
                if (!System.IO.Directory.Exists(pathDir))
                {
                    System.IO.Directory.CreateDirectory(pathDir);
                }

                RecProcessStart(ffmpegOption);
            }
            catch (Exception ex)
            {
                Common.ErrorLogs.Write(ex, "Stream.DownloadMusic");
                DownloadprogressChanged?.Invoke(videoinfos, "Canceled", "Canceled", 0, "", "", "", PathFileDirectory);
            }
        }

        /// <summary>
        /// Wraps the URL in double quotes for the command line, turning embedded quotes into %22 so
        /// they cannot end the argument early. For example, a"b becomes "a%22b", and null becomes
        /// "".
        /// </summary>
        private static string QuoteUrl(string url)
        {
            return "\"" + (url ?? "").Replace("\"", "%22") + "\"";
        }

        private void RecProcessStart(string option)
        {
            Common.FfmpegController ffmpeg = new Common.FfmpegController();

            // Without the ffmpeg executable nothing is recorded, and Canceled is raised.
            if (!System.IO.File.Exists(ffmpeg.pathFfmpeg))
            {
                DownloadprogressChanged?.Invoke(videoinfos, "Canceled", "Canceled", 0, "", "", "", PathFileDirectory);
                return;
            }

            try
            {
                // Output redirection requires UseShellExecute to be false. Stdin is redirected so
                // that StopDownload can send "q" to ffmpeg.
                RecProcess.StartInfo.CreateNoWindow = true;
                RecProcess.StartInfo.UseShellExecute = false;
                RecProcess.StartInfo.RedirectStandardOutput = true;
                RecProcess.StartInfo.RedirectStandardError = true;
                RecProcess.StartInfo.RedirectStandardInput = true;
                RecProcess.EnableRaisingEvents = true;
                RecProcess.OutputDataReceived += new DataReceivedEventHandler(RecProcessOutputDataReceived);
                RecProcess.ErrorDataReceived += new DataReceivedEventHandler(RecProcessErrorDataReceived);
                // ffmpeg writes its progress lines to stderr, so the parsing handler is attached
                // to ErrorDataReceived as well as OutputDataReceived.
                RecProcess.ErrorDataReceived += new DataReceivedEventHandler(RecProcessOutputDataReceived);
                RecProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                RecProcess.StartInfo.FileName = ffmpeg.pathFfmpeg;
                RecProcess.StartInfo.Arguments = option;
                RecProcess.Start();

                // The asynchronous reads can begin only after Start. They drain both pipes while
                // WaitForExit blocks, so ffmpeg is not stalled by a full pipe.
                RecProcess.BeginOutputReadLine();
                RecProcess.BeginErrorReadLine();

                // Blocks this thread until ffmpeg exits, whether it ends normally, fails, or stops
                // after "q".
                RecProcess.WaitForExit();

                // isRecordCanceled is set only by StopDownload. It and a failed ffmpeg exit choose
                // the final Canceled event (progress 0); otherwise finished (progress 100) follows.
                if (isRecordCanceled || RecProcess.ExitCode != 0)
                {
                    DownloadprogressChanged?.Invoke(videoinfos, "Canceled", "Canceled", 0, "", "", "", PathFileDirectory);
                }
                else
                {
                    DownloadprogressChanged?.Invoke(videoinfos, "finished", "finished", 100, "", "", "", PathFileDirectory);
                }
                RecProcess.Dispose();
            }
            catch (Exception ex)
            {
                Common.ErrorLogs.Write(ex, "Stream.RecProcessStart");
                DownloadprogressChanged?.Invoke(videoinfos, "Canceled", "Canceled", 0, "", "", "", PathFileDirectory);
            }
        }

        private void RecProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    // Matches ffmpeg status lines such as "size= 1024kB time=00:00:04.00
                    // bitrate=2097.2kbits/s speed=1.0x". Only the size group is used; in that
                    // example " 1024kB " is trimmed to "1024kB".
                    System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("size=(?<size>.*?)time=(?<time>.*?)bitrate=(?<bitrate>.*?)speed=(?<speed>.*?)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);

                    if (r.IsMatch(e.Data))
                    {
                        System.Text.RegularExpressions.Match m = r.Match(e.Data);
                        string allinfo = "download";
                        string taskname = "download";
                        // -1 marks the total as unknown for a stream recording. maxSize and eta
                        // stay empty for the same reason.
                        double progress = -1;
                        string maxSize = "";
                        string downloadedSize = "";
                        string eta = "";

                        if (m.Groups["size"] != null)
                        {
                            downloadedSize = m.Groups["size"].Value.Trim();
                        }

                        DownloadprogressChanged?.Invoke(videoinfos, allinfo, taskname, progress, maxSize, downloadedSize, eta, PathFileDirectory);
                    }
                }
            }
            catch (Exception ex)
            {
                // A malformed line is logged and swallowed, so the read callbacks keep delivering
                // later lines.
                Common.ErrorLogs.Write(ex, "RadioRecorder.timeFreeRecProcessOutputDataReceived");
            }
        }

        private void RecProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
        {

        }

        /// <summary>
        /// The flag is set before "q" is sent because ffmpeg can exit with code 0 after quitting.
        /// Without the flag, RecProcessStart would report "finished" instead of "Canceled". Closing
        /// stdin after the write ends ffmpeg's input. Any exception from checking or writing to the
        /// process is caught here and not rethrown.
        /// </summary>
        public void StopDownload()
        {
            isRecordCanceled = true;

            try
            {
                if (RecProcess != null && RecProcess.HasExited == false)
                {
                    RecProcess.StandardInput.Write("q");
                    RecProcess.StandardInput.Close();
                }
            }
            catch (Exception ex)
            {
                string ss = ex.Source;
            }
        }






    }
}
