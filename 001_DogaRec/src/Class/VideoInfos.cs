/*
 * Holds the metadata and live download state of one video entry, and raises PropertyChanged for
 * its display-facing properties so bound views refresh while a download runs. Each notifying
 * setter writes its private backing member, then calls OnPropertyChanged with the public property
 * name. Setting Filesize also derives FileSizeText through GetFileSizeText, so both names are
 * notified. AbortableBackgroundWorker is a BackgroundWorker whose DoWork can be run synchronously
 * through RunWork and stopped with Abort, which cancels and then aborts the thread recorded by
 * OnDoWork.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace DogaRec.Class
{
    /// <summary>
    /// ビデオ情報を格納するクラス 
    /// </summary>
    public class VideoInfos : INotifyPropertyChanged
    {
        public bool isInfosFilled = false;
        public string VideoUrl { get; set; }

        /// <summary>
        /// Public backing member of Title; assigning it directly raises no PropertyChanged, unlike
        /// the Title setter.
        /// </summary>
        public string _Title {get;set;}
        public string Id { get; set; }
        public string Description { get; set; }
        public string[] Tags { get; set; }
        public string[] Categories { get; set; }
        public string Thumbnail { get; set; }
        /// <summary>
        /// Backing member of Filesize; assigning it directly neither notifies nor updates
        /// FileSizeText.
        /// </summary>
        public long _Filesize { get; set; }
        public string Extractor { get; set; }
        public string Duration { get; set; }
        public double FileNum { get; set; }
        public string LoginId { get; set; }
        public string LoginPwd { get; set; }

        //元に動画URL
        public string webpage_url { get; set; }
        //ビデオ/オーディオ
        public string MediaTypeText { get; set; }
        //ファイルタイプ
        private string _MediaType { get; set; }
        //表示用 Filesize
        private string _FileSizeText { get; set; }
        //ステータス
        private string _StatusText { get; set; }
        //ダウンロードプログレス
        private double _Progress { get; set; }
        //ダウンロードプログレス Text 
        private string _ProgressText { get; set; }
        //ダウンロードプログレス Doubleじゃ不定状態がだめ
        private bool _IsProgressIndeterminate { get; set; }
        //残り時間
        private string _ESTText { get; set; }
        public string SavedFileFullPath { get; set; }
        //背景色の変更
        private string _BackgroundColor { get; set; }
        //ダウンロードプロセスを入れておく
        public YouTubeDL youtubeDL { get; set; }
        //gyao用　バグが起こると面倒だから
        public object gyao { get; set; }


        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value;
                OnPropertyChanged("Title");
            }
        }
   
        public long Filesize
        {
            get { return _Filesize; }
            set
            {
                _Filesize = value;
                // Set through FileSizeText, so listeners get a "FileSizeText" notification as well.
                FileSizeText = GetFileSizeText(value);
                OnPropertyChanged("Filesize");
            }
        }
   
        public string BackgroundColor
        {
            get {
                // An unset or empty color reads back as opaque white and is stored on first read,
                // without raising a BackgroundColor notification.
                if (string.IsNullOrEmpty(_BackgroundColor))
                {
                    _BackgroundColor = "#FFFFFFFF";
                }

                return _BackgroundColor; }
            set {
                _BackgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }

        public string MediaType
        {
            get{
                return _MediaType;
            }

            set{
                _MediaType = value;
                // Only "video" and "music" update MediaTypeText; any other value leaves the
                // previous text in place, and this setter raises no notification.
                switch (value)
                {
                    case "video":
                        MediaTypeText = "video";
                        break;
                    case "music":
                        MediaTypeText = "music";
                        break;
                }
            }
        }

        public string FileSizeText
        {
            get { return _FileSizeText; }

            set
            {
                _FileSizeText = value;
                OnPropertyChanged("FileSizeText");
            }
        }

        public string StatusText
        {
            get { return _StatusText; }
            set
            {
                _StatusText = value;
                OnPropertyChanged("StatusText");
            }
        }

        public double Progress
        {
            get { return _Progress; }
            set
            {
                _Progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public string ProgressText
        {
            get { return _ProgressText; }

            set
            {
                _ProgressText = value;
                OnPropertyChanged("ProgressText");
            }
        }


        public bool IsProgressIndeterminate
        {
            get { return _IsProgressIndeterminate; }

            set
            {
                _IsProgressIndeterminate = value;
                OnPropertyChanged("IsProgressIndeterminate");
            }
        }

        public string ESTText
        {
            get { return _ESTText; }
            set
            {
                _ESTText = value;
                OnPropertyChanged("ESTText");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string name)
		{
			// Handlers run synchronously on whichever thread assigned the property.
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

        /// <summary>
        ///  ファイルサイズの変換
        ///  これもBindingするので。
        /// </summary>
        /// <returns>The file size text.</returns>
        /// <param name="bytes">Bytes.</param>
		private string GetFileSizeText(long bytes)
		{

			// Each smaller unit is computed from the remainder left by the larger one and rounded
			// to one decimal place; the largest unit whose rounded value is at least 1 is
			// returned. Example: 1,572,864 bytes gives 0.0015 GB, which rounds to 0, then
			// 1,572,864 / 1,048,576 = 1.5, so "1.5 MB".
			double gbValue = bytes / (1024.0 * 1024 * 1024);
			gbValue = Math.Round(gbValue, 1, MidpointRounding.AwayFromZero);
			double gbRemainder = bytes % (1024 * 1024 * 1024);

			double mbValue = gbRemainder / (1024 * 1024);
			mbValue = Math.Round(mbValue, 1, MidpointRounding.AwayFromZero);
			double mbRemainder = gbRemainder % (1024 * 1024);

			double kbValue = mbRemainder / 1024;
			kbValue = Math.Round(kbValue, 1, MidpointRounding.AwayFromZero);

			// Bare digits with no unit are kept only when every rounded unit is below 1, e.g. 500
			// bytes gives 500 / 1024 = 0.49 KB, so "500".
			string filesizestring = bytes.ToString();
			// Rounding comes before this test, so 1,020 MB (0.996 GB) rounds to 1.0 and shows as
			// "1 GB"; the number is formatted with the current culture's decimal separator.
			if (gbValue >= 1)
			{
				filesizestring = gbValue.ToString() + " GB";
			}
			else if (mbValue >= 1)
			{
				filesizestring = mbValue.ToString() + " MB";
			}
			else if (kbValue >= 1)
			{
				filesizestring = kbValue.ToString() + " KB";
			}

			return filesizestring;
		}
    }

    //YouTubeDLのキャンセル用
    public class AbortableBackgroundWorker : BackgroundWorker
    {
        //Use for cancellation
        Thread workerThread;

        /// <summary>
        /// Both flags are enabled so CancelAsync and ReportProgress are permitted on this worker.
        /// </summary>
        public AbortableBackgroundWorker()
        {
            this.WorkerSupportsCancellation = true;
            this.WorkerReportsProgress = true;

        }


        /// <summary>
        /// Runs DoWork synchronously on the calling thread instead of through RunWorkerAsync, so
        /// IsBusy stays false; any exception from a handler is caught and passed to
        /// RunWorkerCompleted as Error, and reading Result in a completion handler then throws, as
        /// it also does when Cancelled is true.
        /// </summary>
        public void RunWork(object objectState)
        {
            DoWorkEventArgs e = new DoWorkEventArgs(objectState);

            Exception thrownException = null;

            try
            {
                OnDoWork(e);
            }
            catch (Exception ex)
            {
                thrownException = ex;
            }

            // Cancel is true here when OnDoWork turned a thread abort into a cancellation or when
            // a handler set it.
            OnRunWorkerCompleted(new RunWorkerCompletedEventArgs(e.Result, thrownException, e.Cancel));
        }

        /// <summary>
        /// Holds any object a caller wants to keep with the worker; nothing in this class reads it.
        /// </summary>
        public object Tag { get; set; }

        //Modified so I can invoke the DoWork event manually
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // Recorded before the handlers run so that Abort can target the thread doing the work.
            workerThread = Thread.CurrentThread;

            try
            {
                base.OnDoWork(e);
            }
            catch(ThreadAbortException)
            {
                e.Cancel=true; //We must set Cancel property to true!
                Thread.ResetAbort(); //Prevents ThreadAbortException propagation
            }
            finally
            {
                // Cleared however the work ends, so a later Abort does not hit this thread once
                // the work is over.
                workerThread = null;
            }
        }

        /// <summary>
        /// Requests cancellation and then aborts the recorded thread; OnDoWork catches the abort,
        /// sets Cancel and resets it, so the thread continues on to RunWorkerCompleted. Any
        /// exception thrown by the abort call is discarded.
        /// </summary>
        public void Abort()
        {
            // Work started through RunWork leaves IsBusy false, so the recorded thread counts too.
            if (base.IsBusy || workerThread != null)
            {
                base.CancelAsync();
                try
                {
                    if (workerThread != null)
                    {
                        workerThread.Abort();
                        // Cleared so that a repeated Abort does not abort the same thread again.
                        workerThread = null;
                    }
                }
                catch
                {

                }
            }
        }
    }

}
