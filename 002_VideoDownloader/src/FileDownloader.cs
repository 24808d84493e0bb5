/*
 * Downloads one URL to a file on the BackgroundWorker thread, reading it in 64 KB blocks. After
 * each block it updates DownloadSpeed, ETA and FileSize, which other code reads as plain
 * properties. It reports a percentage only when the whole-number value changes. Cancellation is
 * checked between blocks. Exceptions from the request or the file leave OnDoWork and reach
 * RunWorkerCompleted as its Error.
 */
namespace DogaRec.Class
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Net;

    /// <summary>
    /// URLをファイルにダウンロードする。ProgressChanged で進捗(%)、RunWorkerCompleted で完了
    /// (CancelAsync で中止すると e.Cancelled) を知らせる
    /// </summary>
    public class FileDownloader : BackgroundWorker
    {
        private readonly string url;
        private readonly string path;
        private readonly CookieContainer cookieContainer;

        /// <summary>ダウンロード速度 (バイト/秒)</summary>
        public double DownloadSpeed { get; private set; }

        /// <summary>残り時間 (秒)、不明なら0</summary>
        public double ETA { get; private set; }

        /// <summary>ファイルサイズ (バイト)、不明なら0</summary>
        public long FileSize { get; private set; }

        public FileDownloader(string url, string dir, string fileName, CookieContainer cookieContainer)
        {
            this.url = url;
            this.path = Path.Combine(dir, fileName);
            this.cookieContainer = cookieContainer;
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var request = (HttpWebRequest)WebRequest.Create(url);
            // A null container is replaced by an empty one, so the request still accepts cookies.
            request.CookieContainer = cookieContainer ?? new CookieContainer();
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var file = File.Create(path))
            {
                // ContentLength is -1 when the server sends no length, which becomes 0 here.
                FileSize = Math.Max(response.ContentLength, 0);
                var buffer = new byte[65536];
                var watch = Stopwatch.StartNew();
                long done = 0;
                var lastPercent = -1;
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Checked after a read, so that block is dropped and the partial file stays on
                    // disk.
                    if (CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    file.Write(buffer, 0, read);
                    done += read;
                    // Average speed since the start. The 0.001 s floor avoids dividing by zero on
                    // the first block.
                    DownloadSpeed = done / Math.Max(watch.Elapsed.TotalSeconds, 0.001);
                    // For example, a 10 MB file with 4 MB done at 2 MB/s gives 3 seconds.
                    ETA = FileSize > 0 ? Math.Max(FileSize - done, 0) / DownloadSpeed : 0;
                    // Multiplies before dividing in long arithmetic, so 1,500,000 of 3,000,000
                    // gives 50. An unknown size reports 0 throughout.
                    var percent = FileSize > 0 ? (int)(done * 100 / FileSize) : 0;
                    // Sends at most about 101 reports per download, not one per block.
                    if (percent != lastPercent)
                    {
                        lastPercent = percent;
                        ReportProgress(percent);
                    }
                }
            }
        }
    }
}
