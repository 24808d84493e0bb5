/*
 * Holds the state of one download entry shown as a list item, and tells bound UI controls about
 * changes through INotifyPropertyChanged. The setters of Title, Filesize, BackgroundColor,
 * FileSizeText, StatusText, Progress, ProgressText, IsProgressIndeterminate, ESTText and
 * CancelBtnText raise PropertyChanged. The other auto-properties, MediaType and the public field
 * raise nothing. Setting Filesize also builds a readable size string, and setting MediaType maps
 * known codes to a Japanese label. The downloader objects are only stored here, for callers to
 * use.
 */
using System;
using System.ComponentModel;

namespace VideoDownloader
{
    public class VideoInfos : INotifyPropertyChanged
    {
        public string VideoUrl { get; set; }
        public bool isInfosFilled = false;
        public string _Title { get; set; }//yt-dlpで自動生成された動画タイトル。日本語や記号も使われる
        public string Id { get; set; }//yt-dlpで扱うID
        public string Description { get; set; }//yt-dlpから取得した説明欄のテキスト
        public string[] Tags { get; set; }//取得したタグ
        public string[] Categories { get; set; }//取得したカテゴリ
        public string Thumbnail { get; set; }//サムネイルのURL
        public long _Filesize { get; set; }//ファイルサイズ
        public string Extractor { get; set; }//yt-dlpのサイト判定用行
        public string Duration { get; set; }//ビデオの長さ
        public double FileNum { get; set; }//リストに登録されてるID
        public string LoginId { get; set; }//認証用、サイト側が認証を求めた時に使う
        public string LoginPwd { get; set; }//認証用、サイト側が認証を求めた時に使う
        /// <summary>
        /// Backing store for MediaType; its setter also fills MediaTypeText.
        /// </summary>
        private string _MediaType { get; set; }//メディア種別。VIDEOとMUSIC、RADIOがある。
        public string MediaTypeText { get; set; }//MediaType を日本語表記にした物。VIDEO→動画、MUSIC→音楽、RADIO→ラジオ
        private string _FileSizeText { get; set; }//Filesizeを整形した物を入れて使う。
        public string SavedFileFullPath { get; set; }//保存されたファイルの場所
        private string _StatusText { get; set; }
        private double _Progress { get; set; } = 0;
        private string _ProgressText { get; set; }
        private bool _IsProgressIndeterminate { get; set; } = false;
        private string _ESTText { get; set; }
        public YoutubeDL youtubeDL { get; set; }//DLを実行するオブジェクト
        public object gyao { get; set; }//DLを実行するオブジェクト
        public object stream { get; set; }//DLを実行するオブジェクト
        public object streamlink { get; set; }//DLを実行するオブジェクト
        private string _BackgroundColor { get; set; }//Listboxの項目を塗る色
        private string _CancelBtnText { get; set; } = "キャンセル";

        public string Title
        {
            get
            {

                return _Title;
            }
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
                // Writes the backing field rather than the FileSizeText property, so this setter
                // raises only the "Filesize" notification and none for FileSizeText.
                _FileSizeText = GetFileSizeText(value);
                OnPropertyChanged("Filesize");
            }
        }

        public string BackgroundColor
        {
            get
            {
                // A null or empty colour is replaced by opaque white "#FFFFFFFF" and stored on
                // first read, without raising PropertyChanged.
                if (String.IsNullOrEmpty(_BackgroundColor))
                {
                    _BackgroundColor = "#FFFFFFFF";
                }
                return this._BackgroundColor;
            }
            set
            {
                _BackgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }
        public string MediaType
        {
            get
            {
                return _MediaType;
            }
            set
            {
                _MediaType = value;
                // Any value other than the three codes leaves MediaTypeText as it was, so an
                // earlier label stays; this setter raises no notification.
                switch (value)
                {
                    case "VIDEO":
                        MediaTypeText = "動画"; break;
                    case "MUSIC":
                        MediaTypeText = "音楽"; break;
                    case "RADIO":
                        MediaTypeText = "ラジオ"; break;
                    default:
                        break;
                }
            }
        }
        public string FileSizeText
        {
            get
            {

                return _FileSizeText;
            }
            set
            {
                _FileSizeText = value;
                OnPropertyChanged("FileSizeText");
            }
        }
        public string StatusText
        {
            get
            {

                return _StatusText;
            }
            set
            {
                _StatusText = value;
                OnPropertyChanged("StatusText");
            }
        }
        public double Progress
        {
            get
            {

                return _Progress;
            }
            set
            {
                _Progress = value;
                OnPropertyChanged("Progress");
            }
        }
        public string ProgressText
        {
            get
            {

                return _ProgressText;
            }
            set
            {
                _ProgressText = value;
                OnPropertyChanged("ProgressText");
            }
        }
        public bool IsProgressIndeterminate
        {
            get
            {

                return _IsProgressIndeterminate;
            }
            set
            {
                _IsProgressIndeterminate = value;
                OnPropertyChanged("IsProgressIndeterminate");
            }
        }
        public string ESTText
        {
            get
            {

                return _ESTText;
            }
            set
            {
                _ESTText = value;
                OnPropertyChanged("ESTText");
            }
        }
        public string CancelBtnText
        {
            get
            {

                return _CancelBtnText;
            }
            set
            {
                _CancelBtnText = value;
                OnPropertyChanged("CancelBtnText");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // instance, even if a handler unsubscribes in between on another thread.
            var handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }

            handler.Invoke(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Picks the largest unit whose value, rounded to one decimal, is at least 1, for example
        /// 1610612736 bytes gives 1.5 and "1.5 GB", and 5242880 bytes gives 5 and "5 MB".
        /// </summary>
        private String GetFileSizeText(Int64 bytes)
        {
            var bytesPerGb = 1073741824L;
            var gb = (Double)bytes / bytesPerGb;
            // Rounding comes before the >= 1 test, so anything from 0.95 GiB upward is reported in
            // GB, for example 0.96 GiB becomes "1 GB".
            gb = Math.Round(gb, 1, MidpointRounding.AwayFromZero);
            // The remainders only matter in branches reached when the rounded GB (or MB) value is
            // below 1. There the byte count is under one GB (or MB), so each remainder equals the
            // whole byte count.
            var gbto = bytes % bytesPerGb;
            var gbtomb = (Double)gbto / (bytesPerGb / 1024);
            gbtomb = Math.Round(gbtomb, 1, MidpointRounding.AwayFromZero);
            var mbto = gbto % (bytesPerGb / 1024);
            var mbtokb = (Double)mbto / 1024;
            mbtokb = Math.Round(mbtokb, 1, MidpointRounding.AwayFromZero);
            // Fallback with no unit: below about 0.95 KiB, for example 972 bytes (0.949 KiB, which
            // rounds to 0.9), the raw digits "972" are returned.
            string result = bytes.ToString();
            if (gb >= 1)
            {
                result = gb + " GB";
            }
            else if (gbtomb >= 1)
            {
                result = gbtomb + " MB";
            }
            else if (mbtokb >= 1)
            {
                result = mbtokb + " KB";
            }
            return result;
        }

    }
}
