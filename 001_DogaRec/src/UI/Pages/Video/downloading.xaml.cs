/*
 * Runs the page's download queue for videos and music. Entries go into downloadingList, get full
 * metadata if they lack it, and are handed to a downloader picked by URL host or extractor.
 * Progress callbacks track them, and on "finished" their files move from the temp folder into the
 * save directory. They then queue in libraryAddList, where a one-second timer writes each to the
 * SQLite library and moves it to downloadedList. Inserting into downloadingList is what starts a
 * download, because its CollectionChanged handler calls DownloadStart. The flags
 * IsDownloadingListChanged and IsLibraryAdding coordinate removals and timer ticks that overlap
 * those handlers, and Dispatcher.Invoke carries UI updates from non-UI threads.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DogaRec.Common;
using DogaRec.DB.Sqlite;
using DogaRec.Properties;
using DogaRec.Share;
using DogaRec.UI.Main_Window;
using DogaRec.Video;
using VideoDownloader;

namespace DogaRec.UI.Pages.Video
{
    using Settings = DogaRec.Properties.Settings;

    /// <summary>
    /// Downloading.xaml の相互作用ロジック
    /// </summary>
    public partial class Downloading : Page
    {
        /// <summary>
        /// True from the start to the end of a DownloadingList_CollectionChanged run.
        /// RemoveItemFromDownloadingList polls it and waits while it is set, so removals do not
        /// land in the middle of that handler.
        /// </summary>
        private bool IsDownloadingListChanged = false;
        /// <summary>
        /// Set by CheckLibraryAddListTimer_Elapsed while it writes one entry to the database. It
        /// keeps a second tick from starting on the same queue head before the first has finished.
        /// </summary>
        private bool IsLibraryAdding = false;
        public DownloadingCollection downloadingList { get; private set; }     // ダウンロード中の動画
        public DownloadingCollection libraryAddList { get; private set; }     // ライブラリ追加待ちの動画
        public DownloadedCollection downloadedList { get; private set; }     // ダウンロード済みの動画
        /// <summary>
        /// The instance created here is replaced by InitializeCheckLibraryAddListTimer. It is
        /// started by LibraryAddList_CollectionChanged once libraryAddList is non-empty.
        /// </summary>
        private System.Timers.Timer checkLibraryAddListTimer = new System.Timers.Timer();
        // 変数宣言
        private Main_Window.MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// One shared connection object. LibraryAddList_CollectionChanged opens it while entries
        /// are queued and closes it when the queue empties.
        /// </summary>
        private DB.Sqlite.Library dbLibrary = new DB.Sqlite.Library();

        /// <summary>
        /// The three collections are built before InitializeComponent, and their handlers are
        /// attached afterwards. From then on, every insert into downloadingList starts a download
        /// through DownloadingList_CollectionChanged.
        /// </summary>
        public Downloading()
        {
            downloadingList = new DownloadingCollection();
            libraryAddList = new DownloadingCollection();
            downloadedList = new DownloadedCollection();

            InitializeComponent();
            downloadingList.CollectionChanged += DownloadingList_CollectionChanged;
            libraryAddList.CollectionChanged += LibraryAddList_CollectionChanged;
            downloadedList.CollectionChanged += downloadedList_CollectionChanged;
            DownloadingListView.DataContext = downloadingList;
            DownloadedListView.DataContext = downloadedList;
            InitializeCheckLibraryAddListTimer();
        }
        private void InitializeCheckLibraryAddListTimer()
        {
            // ライブラリに追加するための時間差を作り出すためのタイマー
            checkLibraryAddListTimer = new Timer();
            // With a 1000 ms interval, at most one queued entry is registered per tick. For
            // example, three entries finishing together reach the library over roughly three
            // seconds.
            checkLibraryAddListTimer.Interval = 1000;
            // Stays off until the first entry arrives in libraryAddList. Because no
            // SynchronizingObject is set, Elapsed runs on a thread-pool thread.
            checkLibraryAddListTimer.Enabled = false;
            checkLibraryAddListTimer.Elapsed += CheckLibraryAddListTimer_Elapsed;
        }
        /// <summary>
        /// Scans the whole list without stopping early and returns true if any entry has the same
        /// VideoUrl. An empty list, or one without a match, returns false.
        /// </summary>
        public bool IsDupDownloadingItem(VideoInfos videoinfos)
        {
            bool isDup = false;
            if (downloadingList.Count > 0)
            {
                foreach (VideoInfos item in downloadingList)
                {
                    if (item.VideoUrl == videoinfos.VideoUrl)
                    {
                        isDup = true;
                    }
                }
            }
            return isDup;
        }

        /// <summary>
        /// Rejects a URL already in downloadingList and shows a message box instead. Inserting at
        /// index 0 raises CollectionChanged with NewStartingIndex 0, which the handler uses to find
        /// this entry and start it.
        /// </summary>
        public async void AddDownload(VideoInfos videoinfos)
        {
            // キューがダウンロード中の動画urlリストに存在しない場合のみ
            foreach (VideoInfos item in downloadingList)
            {
                // URLs are compared by exact string equality, so the same video reached by a
                // differently written URL is not caught here.
                if (item.VideoUrl == videoinfos.VideoUrl)
                {
                    MessageBox.Show("現在ダウンロード中の動画です");
                    return;
                }
            }
            // 動画名から"."を除去する
            videoinfos.Title = videoinfos.Title.Replace(".", "");
            // ビューモデルにインサート
            try
            {
                // If this insert throws, the method waits 3 seconds and tries once more. A second
                // failure is not caught in this method.
                downloadingList.Insert(0, videoinfos);
            }
            catch
            {
                await System.Threading.Tasks.Task.Delay(3000);
                // 追加を再試行
                downloadingList.Insert(0, videoinfos);
            }
        }
        /// <summary>
        /// Builds a placeholder entry from a bare URL: the URL doubles as the title until metadata
        /// arrives. The handler branches on isInfosFilled, which this overload leaves untouched, to
        /// decide whether to fetch metadata first.
        /// </summary>
        public void AddDownload(string videoUrl, string mediaType)
        {
            // キューがダウンロード中の動画urlリストに存在しない場合のみ
            foreach (VideoInfos item in downloadingList)
            {
                if (item.VideoUrl == videoUrl)
                {
                    MessageBox.Show("現在ダウンロード中の動画です");
                    return;
                }
            }
            // ビデオインフォを作成する
            VideoInfos videoinfos = new VideoInfos();
            // The URL decides which metadata and download branch the entry later takes, because
            // both are chosen from Uri.Host.
            videoinfos.VideoUrl = videoUrl;
            videoinfos.Title = videoUrl;
            videoinfos.StatusText = "情報取得中";
            // MediaType is carried through to the save path, the library table (MUSIC versus
            // video) and the copy settings.
            videoinfos.MediaType = mediaType;
            // ビューモデルにインサート
            downloadingList.Insert(0, videoinfos);
        }
        /// <summary>
        /// Removes the entry by reference; any exception is written to the error log rather than
        /// shown.
        /// </summary>
        public void FinishDownload(VideoInfos videoinfos)
        {
            try
            {
                downloadingList.Remove(videoinfos);
            }
            catch (Exception e)
            {
                // 繰り返しで二回remove通ってしまう可能性を加味してエラーは出さない
                ErrorLogs.Write(e, "Downloading - FinishDownload");
            }
        }

        /// <summary>
        /// Runs DownloadStart on a thread-pool thread. The returned task completes once
        /// DownloadStart returns, which can be before the download it launched has ended.
        /// </summary>
        public async System.Threading.Tasks.Task DownloadStartTaskAsync(VideoInfos item)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                DownloadStart(item);
            });
        }
        /// <summary>
        /// ダウンロード開始
        /// </summary>
        /// <param name="item"></param>
        private void DownloadStart(VideoInfos item)
        {
            // A null item does nothing. Otherwise the entry is marked as preparing and a YoutubeDL
            // instance is created with its progress handler already attached.
            if (item != null)
            {
                item.StatusText = "準備中";
                VideoDownloader.YoutubeDL youtube = new YoutubeDL();
                // An unknown size (zero or negative) blanks the size text so the row shows nothing
                // until a progress event supplies maxSize.
                if (item.Filesize <= 0)
                {
                    item.FileSizeText = "";
                }

                youtube.DownloadprogressChanged += new YoutubeDL.DownloadprogressEventHandler(DownloadprogressChanged);
                string youtubeDLVideoOptions = "";
                // The same option string is passed to whichever downloader is picked below,
                // including the stream downloaders.
                youtubeDLVideoOptions = ID3.GetYoutubeDLVideoOptions();
                // The branches are checked in order: the three host tests come first, then the
                // extractor tests. A URL matching a host test never reaches the extractor
                // branches, even if its extractor would match.
                Uri url = new Uri(item.VideoUrl);
                // アカウント情報を渡す場合
                if (url.Host.Contains(".youtube."))
                {
                    // The temp folder is TempDirectory\DogaRec\download\ followed by Extractor_Id,
                    // with SpecialChars.Delete applied to both parts. The downloader is stored on
                    // the entry so CancelButton_Click can stop it.
                    youtube.Download(item, Settings.Default.TempDirectory + "\\DogaRec\\download\\" + SpecialChars.Delete(item.Extractor) + "_" + SpecialChars.Delete(item.Id), youtubeDLVideoOptions, item.LoginId, item.LoginPwd);
                    item.youtubeDL = youtube;
                }
                else if (url.Host.Contains(".nicovideo.jp"))
                {
                    // Credentials come from the application settings here, with the stored
                    // password decrypted, instead of the entry's own LoginId and LoginPwd.
                    youtube.Download(item, Settings.Default.TempDirectory + "\\DogaRec\\download\\" + SpecialChars.Delete(item.Extractor) + "_" + SpecialChars.Delete(item.Id), youtubeDLVideoOptions, Settings.Default.nicoEmail, EncryptDecryptString.DecryptString(Settings.Default.nicoPass, "DogaRec.nicopass"));
                    item.youtubeDL = youtube;
                }
                else if (url.Host.Contains("gyao.yahoo.co.jp"))
                {
                    // This host is downloaded with empty login values.
                    youtube.Download(item, Settings.Default.TempDirectory + "\\DogaRec\\download\\" + SpecialChars.Delete(item.Extractor) + "_" + SpecialChars.Delete(item.Id), youtubeDLVideoOptions, "", "");
                    item.youtubeDL = youtube;
                }
                else if (item.Extractor.Contains("tver.jp") || url.Host.Contains("manifest.prod.boltdns.net"))
                {
                    // Stream branches detach the YoutubeDL handler and attach the same
                    // DownloadprogressChanged to the stream downloader. Progress is then reported
                    // only once, by the object that actually runs.
                    DogaRec.Video.Stream stream = new DogaRec.Video.Stream();
                    youtube.DownloadprogressChanged -= new YoutubeDL.DownloadprogressEventHandler(DownloadprogressChanged);
                    stream.DownloadprogressChanged += new DogaRec.Video.Stream.DownloadprogressEventHandler(DownloadprogressChanged);
                    // Id is replaced with the title's hash code, so entries with the same title
                    // get the same Id and temp path within one run.
                    item.Id = item.Title.GetHashCode().ToString();
                    string outputFilename = SpecialChars.Delete(item.Id);
                    // Names of 50 characters or more are cut to their first 49. For example, a
                    // 60-character Id keeps 49 characters, and so does a 50-character one.
                    if (outputFilename.Length >= 50) outputFilename = outputFilename.Substring(0, 49);
                    // The prefix here is the fixed text "tver" rather than the extractor, unlike
                    // the other branches.
                    outputFilename = Settings.Default.TempDirectory + "\\DogaRec\\download\\" + SpecialChars.Delete("tver") + "_" + outputFilename;
                    stream.DownloadTaskAsync(item, outputFilename, youtubeDLVideoOptions);
                    item.stream = stream;
                }
                else if (item.Extractor.Contains("ABEMA"))
                {
                    // Stored in streamlink, which CancelButton_Click casts back to Abema by
                    // checking the extractor.
                    Abema stream = new Abema();
                    youtube.DownloadprogressChanged -= new YoutubeDL.DownloadprogressEventHandler(DownloadprogressChanged);
                    stream.DownloadprogressChanged += new Abema.DownloadprogressEventHandler(DownloadprogressChanged);
                    string outputFilename = SpecialChars.Delete(item.Id);
                    if (outputFilename.Length >= 50) outputFilename = outputFilename.Substring(0, 49);
                    outputFilename = Settings.Default.TempDirectory + "\\DogaRec\\download\\" + SpecialChars.Delete(item.Extractor) + "_" + outputFilename;
                    stream.DownloadTaskAsync(item, outputFilename, youtubeDLVideoOptions);
                    item.streamlink = stream;
                }
                else if (item.Extractor.Contains("A＆G"))
                {
                    Ag stream = new Ag();
                    youtube.DownloadprogressChanged -= new YoutubeDL.DownloadprogressEventHandler(DownloadprogressChanged);
                    stream.DownloadprogressChanged += new Ag.DownloadprogressEventHandler(DownloadprogressChanged);
                    // Appends the current time in yyyy/MM/dd HH:mm:ss form to the title, so
                    // repeated recordings of the same programme get distinct titles.
                    item.Title = item.Title + " (" + System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + ")";
                    string outputFilename = SpecialChars.Delete(item.Id);
                    if (outputFilename.Length >= 50) outputFilename = outputFilename.Substring(0, 49);
                    outputFilename = Settings.Default.TempDirectory + "\\DogaRec\\download\\" + SpecialChars.Delete(item.Extractor) + "_" + outputFilename;
                    stream.DownloadTaskAsync(item, outputFilename, youtubeDLVideoOptions);
                    item.streamlink = stream;
                }

                else
                {
                    // Every other host goes through YoutubeDL with the entry's own login values.
                    youtube.Download(item, Settings.Default.TempDirectory + "\\DogaRec\\download\\" + SpecialChars.Delete(item.Extractor) + "_" + SpecialChars.Delete(item.Id), youtubeDLVideoOptions, item.LoginId, item.LoginPwd);
                    item.youtubeDL = youtube;
                }
            }
        }

        /// <summary>
        /// Copies the downloaded entry's metadata field by field into the library row type, with
        /// filepath taken from the caller. This is the record handed to AddVideo or AddMusic.
        /// </summary>
        private DogaRec.DB.Sqlite.Library.VideoInfos SetLibraryVideoInfos(VideoInfos videoinfos, string filepath)
        {
            DogaRec.DB.Sqlite.Library.VideoInfos libraryVideoInfos = new DogaRec.DB.Sqlite.Library.VideoInfos();
            libraryVideoInfos.videoUrl = videoinfos.VideoUrl;
            libraryVideoInfos.extractor = videoinfos.Extractor;
            libraryVideoInfos.vid = videoinfos.Id;
            libraryVideoInfos.title = videoinfos.Title;
            libraryVideoInfos.description = videoinfos.Description;
            libraryVideoInfos.categories = videoinfos.Categories;
            libraryVideoInfos.tags = videoinfos.Tags;
            libraryVideoInfos.thumbnail = videoinfos.Thumbnail;
            libraryVideoInfos.filesize = videoinfos.Filesize;
            libraryVideoInfos.duration = videoinfos.Duration;
            libraryVideoInfos.filepath = filepath;
            return libraryVideoInfos;
        }
        // ファイル名を取得する
        private string GetSaveFileName(string fullPath)
        {
            // Picks a free path. If C:\v\a.mp4 exists, it tries a(1).mp4, then a(2).mp4, and so
            // on, returning the first that does not exist. A path that does not exist comes back
            // unchanged.
            int i = 1;
            // ファイル名を取得する
            string name = Path.GetFileNameWithoutExtension(fullPath);
            // 拡張子を取得する
            string ext = Path.GetExtension(fullPath);
            // ディレクトリを取得する
            string dir = Path.GetDirectoryName(fullPath);
            // 空のファイル名を作成する
            string f = fullPath;

            //ファイル名が重複しないか確認する。存在していたらファイル名を変更する。
            while (File.Exists(f))
            {
                // The counter grows each pass, so the suffix is always one more than the last one
                // tried.
                string newFile = string.Format("{0}({1})", name, i++);
                f = Path.Combine(dir, newFile + ext);
            }

            // 新しいファイル名
            return f;
        }

        /// <summary>
        /// Copies a tree into movePath and then deletes the source. The target is emptied first, so
        /// the non-overwriting File.Copy below does not meet leftover files of the same name.
        /// </summary>
        private void MoveDirectory(string sourcePath, string movePath)
        {
            // 移動先フォルダを空にする（なければ作成）
            ClearDirectory(movePath);

            // ディレクトリ直下のファイル取得
            string[] files = Directory.GetFiles(sourcePath);
            // ディレクトリ内のファイルをコピー
            foreach (string file in files)
            {
                // Only files at this level are copied here; subfolders are handled by the
                // recursive call, which clears or creates each matching target subfolder.
                File.Copy(file, Path.Combine(movePath, Path.GetFileName(file)));
            }

            // ディレクトリ直下のディレクトリを取得する
            string[] dirs = Directory.GetDirectories(sourcePath);
            // ディレクトリ内のディレクトリを移動する（再帰を使用）
            foreach (string dir in dirs)
            {
                MoveDirectory(dir, Path.Combine(movePath, Path.GetFileName(dir)));
            }

            // もとのディレクトリを削除
            if (Directory.Exists(sourcePath))
            {
                // A failed deletion of the source is swallowed, so the copy stands even if the
                // source folder remains.
                try { Directory.Delete(sourcePath, true); }
                catch { }
            }
        }

        /// <summary>
        /// Deletes the files in path and recursively in its subfolders, but leaves the subfolders
        /// themselves. If path is missing, it creates it instead. Any exception ends the method
        /// silently, which can leave the folder partly cleared.
        /// </summary>
        private void ClearDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // ディレクトリ直下のファイル取得
                    string[] files = Directory.GetFiles(path);

                    // ディレクトリ内のファイルを削除
                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }

                    // ディレクトリ直下のディレクトリを取得する
                    string[] dirs = Directory.GetDirectories(path);

                    // ディレクトリ内のディレクトリの中身を削除する（再帰を使用）
                    foreach (string dir in dirs)
                    {
                        ClearDirectory(dir);
                    }
                }
                else
                {
                    Directory.CreateDirectory(path);
                }


            }
            catch (Exception)
            {
                return;
            }
        }

        private void ResetVideoLibrary()
        {
            // Dispatcher.Invoke is needed because the timer tick that calls this runs off the UI
            // thread, while the four library pages are UI objects. The call blocks until the
            // refresh has run.
            this.Dispatcher.Invoke(() =>
            {
                mainWindow.LibraryPage.VideoPage.ResetVideoLibrary();
                mainWindow.VideoPage.VideoLibraryPage.ResetVideoLibrary();
                mainWindow.LibraryPage.MusicPage.ResetMusicLibrary();
                mainWindow.VideoPage.MusicLibraryPage.ResetMusicLibrary();
            });
        }
        private void ResetMusicLibrary()
        {
            // Refreshes the same four pages as ResetVideoLibrary, starting with the music ones.
            this.Dispatcher.Invoke(() =>
            {
                mainWindow.LibraryPage.MusicPage.ResetMusicLibrary();
                mainWindow.VideoPage.MusicLibraryPage.ResetMusicLibrary();
                mainWindow.LibraryPage.VideoPage.ResetVideoLibrary();
                mainWindow.VideoPage.VideoLibraryPage.ResetVideoLibrary();
            });
        }

        /// <summary>
        /// Keeps the two toggle buttons in step with the tab control. Exactly one is checked, and
        /// any tab name other than the two known ones falls back to the downloading button.
        /// </summary>
        private void ResetToggleDownloadingTabButton()
        {
            switch ((DownloadingTabControl.SelectedItem as TabItem).Name)
            {
                case "DownloadingTab":
                    DownloadingTabButton.IsChecked = true;
                    DownloadedTabButton.IsChecked = false;
                    break;
                case "DownloadedTab":
                    DownloadingTabButton.IsChecked = false;
                    DownloadedTabButton.IsChecked = true;
                    break;
                default:
                    DownloadingTabButton.IsChecked = true;
                    DownloadedTabButton.IsChecked = false;
                    break;

            }
        }
        /// <summary>
        /// Builds the stored record for a finished download. actvalue becomes "library." plus
        /// MediaType, for example "library.VIDEO", and isRead is set to true.
        /// </summary>
        private DogaRec.Common.NotificationItem SetNewNotificationItemForVideo(VideoDownloader.VideoInfos videoinfos)
        {
            DogaRec.Common.NotificationItem item = new DogaRec.Common.NotificationItem();
            item.title = videoinfos.MediaTypeText;
            item.msg = "「" + videoinfos.Title + "」のダウンロードが終了しました。";
            item.imgtype = "video";
            item.acttype = "page";
            item.actvalue = "library." + videoinfos.MediaType;
            item.isRead = true;
            item.isImportant = false;
            return item;
        }
        /// <summary>
        /// Only "MUSIC" selects the music title and icon; any other media type, including null,
        /// gets the video ones.
        /// </summary>
        private DogaRec.Common.NotificationItem SetAnyNotification(string title, string msg, string mediatype, string actiontype, string actvalue)
        {
            DogaRec.Common.NotificationItem item = new DogaRec.Common.NotificationItem();
            if (mediatype == "MUSIC")
            {
                item.title = "音楽";
                item.imgtype = "music";
            }
            else
            {
                item.title = "動画";
                item.imgtype = "video";
            }
            item.msg = msg;
            item.acttype = actiontype;
            item.actvalue = actvalue;
            item.isRead = true;
            item.isImportant = false;
            return item;
        }
        /// <summary>
        /// Writes the completion record to the notification table and then shows a completion toast
        /// for the entry.
        /// </summary>
        private void SendNotification(VideoDownloader.VideoInfos videoinfos)
        {
            DogaRec.Common.NotificationItem item = SetNewNotificationItemForVideo(videoinfos);
            Notification dbNotification = new Notification();
            dbNotification.Add(item);
            DogaRec.Common.Toast toast = new Toast(this.mainWindow);
            toast.SendDownloadCompleted(videoinfos);
        }
        /// <summary>
        /// Stores the notification and shows a toast with toastMsg as its text. The action pair is
        /// added only when actvalue is non-empty, so error calls, which pass "", produce a toast
        /// with no action.
        /// </summary>
        private void SendAnyNotification(string title, string msg, string mediatype, string actiontype, string actvalue, string toastMsg)
        {
            DogaRec.Common.NotificationItem item = SetAnyNotification(title, msg, mediatype, actiontype, actvalue);
            Notification dbNotification = new Notification();
            dbNotification.Add(item);
            System.Collections.Generic.Dictionary<string, string> actList = new System.Collections.Generic.Dictionary<string, string>();
            if (!string.IsNullOrEmpty(actvalue))
            {
                actList.Add("action", actiontype);
                actList.Add("actvalue", actvalue);
            }
            DogaRec.Common.Toast toast = new Toast(this.mainWindow);
            toast.Send(toastMsg, title, actList);
        }
        // コピー
        private void CopyVideo(string filePath, VideoInfos videoinfos)
        {
            // 書き出し
            string mediatypetext = "動画";
            // Video settings are the default; only MediaType "MUSIC" switches to the music
            // directory and format.
            string dir = Settings.Default.VideoCopyDirectory;
            string format = Settings.Default.VideoCopyFormat;
            if (videoinfos.MediaType == "MUSIC")
            {
                mediatypetext = "音楽";
                dir = Settings.Default.MusicCopyDirectory;
                format = Settings.Default.MusicCopyFormat;
            }
            // Without a target folder, nothing is copied and only an error notification is sent.
            if (string.IsNullOrEmpty(dir))
            {// 保存先フォルダが空だった場合は無し

                SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のコピー先のフォルダが設定されていないためコピーを中断しました。", videoinfos.MediaType, "error", "", mediatypetext + "のコピーに失敗");
                return;
            }
            if (!System.IO.Directory.Exists(dir))
            {
                // ディレクトリがなければ作成する
                System.IO.Directory.CreateDirectory(dir);
            }
            string newFilePath = "";
            // A format of "copy" means a plain file copy that keeps the source extension. Any
            // other value is used directly as the new extension and triggers a conversion.
            if (format == "copy")
            {
                // コピーの場合
                newFilePath = dir + "\\" + SpecialChars.EscapeTitleString(videoinfos.Title) + System.IO.Path.GetExtension(filePath);
                try
                {
                    // Overwrites an existing file of the same name. Each failure type gets its own
                    // notification text, and all of them use actvalue "", so the toast carries no
                    // action.
                    System.IO.File.Copy(filePath, newFilePath, true);
                    SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のコピーが終了しました。", videoinfos.MediaType, "folder", newFilePath, mediatypetext + "のコピー完了");
                }
                catch (System.IO.FileNotFoundException)
                {
                    SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のコピー元のファイルが見つからなかったため、コピーに失敗しました。", videoinfos.MediaType, "error", "", mediatypetext + "のコピーに失敗");
                }
                catch (System.IO.DirectoryNotFoundException)
                {
                    SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のコピー先のフォルダが存在しないため、コピーに失敗しました。", videoinfos.MediaType, "error", "", mediatypetext + "のコピーに失敗");
                }
                catch (System.UnauthorizedAccessException)
                {
                    SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のコピー先のファイルへのアクセスが拒否されたため、コピーに失敗しました。", videoinfos.MediaType, "error", "", mediatypetext + "のコピーに失敗");
                }
                catch (Exception)
                {
                    SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のコピーに失敗しました。", videoinfos.MediaType, "error", "", mediatypetext + "のコピーに失敗");
                }
            }
            else
            {
                // 変換の場合
                newFilePath = dir + "\\" + SpecialChars.EscapeTitleString(videoinfos.Title) + format;
                // For example, a format of ".mp3" and a title of "abc" give the target
                // dir\abc.mp3, since the format string is appended as is.
                try
                {
                    VideoConvert videoConvert = new VideoConvert();
                    // The success notification is sent from ConvertCompleted, so it appears only
                    // when the converter raises that event. A synchronous exception from Start is
                    // caught below instead.
                    videoConvert.ConvertCompleted += delegate (object s, EventArgs e)
                    {
                        SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のコピーが終了しました。", videoinfos.MediaType, "folder", newFilePath, mediatypetext + "のコピー完了");
                    };
                    string copyOptions = "";
                    copyOptions = ID3.GetCopyFfmpegOptions(mediatypetext);

                    videoConvert.Start(filePath, newFilePath, videoinfos.MediaType, copyOptions, true, false, null);
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "CopyVideo:コピーに失敗しました");
                    SendAnyNotification(videoinfos.Title, "コピーに失敗しました。", videoinfos.MediaType, "error", "", mediatypetext + "のコピーに失敗");
                }
            }
        }

        /// <summary>
        /// ダウンロードリストに変更があった場合の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void DownloadingList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Set before any work and cleared at the end. While this handler is awaiting metadata,
            // removals requested through RemoveItemFromDownloadingList are held back.
            IsDownloadingListChanged = true;
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                try
                {
                    // Reads the new entry by index at the moment the event fires; AddDownload
                    // always inserts at 0.
                    VideoInfos item = downloadingList[e.NewStartingIndex];
                    if (item != null)
                    {
                        // Entries with full metadata start at once on the thread that raised the
                        // event. Placeholders first have their metadata fetched, then get
                        // replaced.
                        if(item.isInfosFilled)
                        {
                            DownloadStart(item);
                        }
                        else
                        {
                            YoutubeDL youtube = new YoutubeDL();
                            // 一時アイテムとして追加されたアイテムの場合以下の通り動作
                            Uri url = new Uri(item.VideoUrl);
                            System.Collections.Generic.List<VideoInfos> videoinfosList;
                            // アカウント情報を渡す場合
                            if (url.Host.Contains(".youtube."))
                            {
                                // Metadata lookups use the stored account for this host and the
                                // other settings-based account below. Hosts outside these tests
                                // use empty credentials.
                                videoinfosList = await youtube.GetVideoInfosTaskAsync(item.VideoUrl, Settings.Default.youtubeEmail, EncryptDecryptString.DecryptString(Settings.Default.youtubePass, "DogaRec.youtubepass"));
                            }
                            else if (url.Host.Contains(".nicovideo.jp"))
                            {
                                videoinfosList = await youtube.GetVideoInfosTaskAsync(item.VideoUrl, Settings.Default.nicoEmail, EncryptDecryptString.DecryptString(Settings.Default.nicoPass, "DogaRec.nicopass"));
                            }
                            else if (url.Host.Contains("gyao.yahoo.co.jp"))
                            {
                                // The result is a list, and each element returned is queued as its
                                // own download below.
                                videoinfosList = await youtube.GetVideoInfosTaskAsync(item.VideoUrl, "", "");
                            }
                            else if (item.Extractor.Contains("tver.jp"))
                            {
                                // These extractors need no lookup. The placeholder is marked as
                                // filled and wrapped in a one-element list after a 3-second wait,
                                // so the same object is removed and then inserted again.
                                item.isInfosFilled = true;
                                videoinfosList = new System.Collections.Generic.List<VideoInfos>();
                                videoinfosList.Add(item);
                                await System.Threading.Tasks.Task.Delay(3000);
                            }
                            else if (item.Extractor.Contains("ABEMA"))
                            {
                                item.isInfosFilled = true;
                                videoinfosList = new System.Collections.Generic.List<VideoInfos>();
                                videoinfosList.Add(item);
                                await System.Threading.Tasks.Task.Delay(3000);
                            }
                            else if (item.Extractor.Contains("A＆G"))
                            {
                                item.isInfosFilled = true;
                                videoinfosList = new System.Collections.Generic.List<VideoInfos>();
                                videoinfosList.Add(item);
                                await System.Threading.Tasks.Task.Delay(3000);
                            }

                            else
                            {
                                // Any other host goes through the YoutubeDL metadata lookup
                                // without credentials.
                                videoinfosList = await youtube.GetVideoInfosTaskAsync(item.VideoUrl, "", "");
                            }
                            // The placeholder is removed by reference, since entries inserted at the
                            // top during the await shift its index; one already gone is skipped.
                            downloadingList.Remove(item);
                            // Each AddDownload re-enters this handler with a filled entry, which
                            // then reaches DownloadStart. For one of the three extractor branches,
                            // the placeholder was just removed, so AddDownload's duplicate check
                            // lets the same object back in.
                            foreach (VideoInfos videoinfos in videoinfosList)
                            {
                                AddDownload(videoinfos);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while resolving or starting an added entry is only logged; the
                    // entry may stay in the list with its current status.
                    ErrorLogs.Write(ex, "DogaRec.UI.Pages.Video.Downloading.DownloadingList_CollectionChanged1");
                }
            }
            // The tab label is refreshed on the UI thread after every change, whether add or
            // remove. For example, three entries read "ダウンロード中（3）".
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    DownloadingTabButton.Content = ("ダウンロード中（" + downloadingList.Count.ToString() + "）");
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "DogaRec.UI.Pages.Video.Downloading.DownloadingList_CollectionChanged2");
                }
            });
            IsDownloadingListChanged = false;
        }
        private void downloadedList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }
        /// <summary>
        /// ライブラリ追加リストが変更された場合の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LibraryAddList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The connection is opened on every change that leaves entries queued and closed once
            // the queue is empty.
            try
            {
                if (libraryAddList.Count > 0)
                {
                    dbLibrary.ConnectionOpen();
                    // The timer is started only if not already running, so many additions still
                    // give a single one-second tick.
                    if (!checkLibraryAddListTimer.Enabled)
                    {
                        checkLibraryAddListTimer.Start();
                    }
                }
                else
                {
                    dbLibrary.ConnectionClose();
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.Pages.Video.Downloading.LibraryAddList_CollectionChanged");
            }
        }
        /// <summary>
        /// ライブラリ登録用タイマー処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckLibraryAddListTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Handles only the head of the queue on each tick, and skips the tick while a previous
            // one is still writing.
            if (libraryAddList.Count > 0 && !IsLibraryAdding)
            {
                VideoInfos item = libraryAddList[0];
                try
                {
                    IsLibraryAdding = true;
                    // The row goes to the music table only for MediaType "MUSIC"; everything else
                    // is stored as video.
                    if (item.MediaType == "MUSIC")
                    {
                        dbLibrary.AddMusic(SetLibraryVideoInfos(item, item.SavedFileFullPath));
                        ResetMusicLibrary();
                    }
                    else
                    {
                        dbLibrary.AddVideo(SetLibraryVideoInfos(item, item.SavedFileFullPath));
                        ResetVideoLibrary();
                    }
                    // The order matters: removing from libraryAddList can trigger the connection
                    // close in LibraryAddList_CollectionChanged. That comes only after the
                    // database write is done.
                    RemoveItemFromDownloadingList(item);
                    libraryAddList.Remove(item);
                    item.StatusText = "完了";
                    // Finished entries go to the top of downloadedList with status "完了", and then
                    // the notification is stored and toasted.
                    downloadedList.Insert(0, item);
                    SendNotification(item);
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "CheckLibraryAddListTimer_Elapsed - downloadList.Remove");
                    // A failed entry leaves the queue too, so it does not block the ones after it.
                    RemoveItemFromDownloadingList(item);
                    // Removing the entry here also lets the next tick move on to the following
                    // one.
                    libraryAddList.Remove(item);
                }
                finally
                {
                    // Cleared even on failure, so the next tick is never blocked by an entry that
                    // threw.
                    IsLibraryAdding = false;
                }
            }
        }

        /// <summary>
        /// ダウンロード時プログレスイベントメソッド
        /// </summary>
        /// <param name="videoinfos"></param>
        /// <param name="allinfo"></param>
        /// <param name="taskname"></param>
        /// <param name="progress"></param>
        /// <param name="maxSize"></param>
        /// <param name="downloadedSize"></param>
        /// <param name="eta"></param>
        /// <param name="savedDirectory"></param>
        private async void DownloadprogressChanged(VideoInfos videoinfos, string allinfo, string taskname, double progress, string maxSize, string downloadedSize, string eta, string savedDirectory)
        {
            // taskname selects the phase. "Canceled" removes the row, "finished" starts
            // post-processing, "download" updates progress, and "ffmpeg" shows conversion. Other
            // names change nothing.
            if (taskname == "Canceled")
            {
                videoinfos.StatusText = "キャンセル";
                videoinfos.Progress = 0;
                videoinfos.ProgressText = "キャンセル";
                videoinfos.ESTText = "";
                // The one-second pause keeps the cancelled status visible before the row is
                // removed.
                await System.Threading.Tasks.Task.Delay(1000);
                try
                {
                    if (downloadingList.Count > 0)
                    {
                        downloadingList.Remove(videoinfos);
                    }
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "DownloadprogressChanged - downloadList.Remove");
                }
            }
            if (taskname == "finished")
            {
                DownloadprogressFinish(videoinfos, savedDirectory);
            }
            if (taskname == "download")
            {
                // 番組配信の場合は終了キャンセルボタンを出す
                if (videoinfos.Extractor == "ABEMA" || videoinfos.Extractor == "A＆G")
                {
                    // For these two extractors the cancel button reads as a recording stop, since
                    // these recordings have no fixed end.
                    videoinfos.CancelBtnText = "録画終了";
                }

                // This block also runs for -1, and the block after it then overwrites those
                // values. A progress of 42.5 shows "42.5%", while exactly 0 leaves the row as it
                // was.
                if (progress != 0)
                {
                    videoinfos.StatusText = "ダウンロード中";
                    videoinfos.Progress = progress;
                    videoinfos.ProgressText = progress.ToString() + "%";
                    videoinfos.IsProgressIndeterminate = false;
                    videoinfos.ESTText = eta;
                    videoinfos.FileSizeText = maxSize;
                }

                // -1 means the total size is unknown. The bar becomes indeterminate and ETA and
                // size read as unknown; the two live extractors show a recording status instead.
                if (progress == -1)
                {
                    videoinfos.StatusText = "ダウンロード中";
                    videoinfos.Progress = 0;
                    videoinfos.ProgressText = "・・・処理中・・・";
                    videoinfos.IsProgressIndeterminate = true;
                    videoinfos.ESTText = "不明";
                    videoinfos.FileSizeText = "不明";

                    // 番組配信の場合は録画中を表示に切り替える
                    if (videoinfos.Extractor == "ABEMA" || videoinfos.Extractor == "A＆G")
                    {
                        videoinfos.StatusText = "録画中";
                        videoinfos.ProgressText = "・・・録画中・・・";
                    }

                }

            }
            if (taskname == "ffmpeg")
            {
                videoinfos.StatusText = "変換中";
                videoinfos.Progress = 100;
                videoinfos.ProgressText = "";
                videoinfos.ESTText = "";
            }

        }
        /// <summary>
        /// ダウンロード時の処理完了後の処理
        /// </summary>
        /// <param name="videoinfos"></param>
        private async void DownloadprogressFinish(VideoInfos videoinfos, string savedDirectory)
        {
            // This instance is only used if MakeThumbnail runs for an entry that skipped the
            // live-extractor branch, which makes its own instance.
            DogaRec.Common.FfmpegController ffmpeg = new FfmpegController();

            videoinfos.Progress = 100;
            videoinfos.ProgressText = "";
            videoinfos.ESTText = "";
            videoinfos.StatusText = "ファイル移動中";
            // The final folder is SaveDirectory\MediaType\Extractor_Id, with Extractor and Id
            // cleaned by SpecialChars.Delete. It is shared by every file from the temp folder.
            string pathMovieDirectory = Settings.Default.SaveDirectory + "\\" + videoinfos.MediaType + "\\" + SpecialChars.Delete(videoinfos.Extractor) + "_" + SpecialChars.Delete(videoinfos.Id);
            // 新しい保存先
            string newSavedDirectory = pathMovieDirectory;
            string thumbnailFilePath = pathMovieDirectory + "\\" + System.IO.Path.GetFileName(videoinfos.Thumbnail);
            try
            {
                // 移動先ディレクトリを作る
                System.IO.Directory.CreateDirectory(pathMovieDirectory);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "DownloadprogressChanged - CreateDirectory");
            }
            try
            {
                // A missing temp folder counts as a failed download. The row is removed and the
                // method returns before the temp-folder deletion at the end.
                if (!System.IO.Directory.Exists(savedDirectory))
                {
                    DogaRec.Common.ErrorMessage.Show("ダウンロードに失敗しました");
                    RemoveItemFromDownloadingList(videoinfos);
                    return;
                }
                foreach (string movieSrc in System.IO.Directory.GetFiles(savedDirectory))
                {
                    string movieSrcTemp = movieSrc;

                    // .flv files are first converted to .mp4 beside the original, and that .mp4 is
                    // the file copied onward.
                    if (System.IO.Path.GetExtension(movieSrcTemp) == ".flv")
                    {
                        videoinfos.StatusText = "変換中";
                        string flvToMp4file = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(movieSrcTemp), System.IO.Path.GetFileNameWithoutExtension(movieSrcTemp) + ".mp4");
                        VideoConvert videoConvertFlv = new VideoConvert();
                        videoConvertFlv.Start(movieSrcTemp, flvToMp4file, videoinfos.MediaType, "", false, true, null);
                        movieSrcTemp = flvToMp4file;
                    }

                    // 保存先フルパス候補（ファイル名重複があるので、ダウンロード後変更可能性あり）
                    string SavedFileFullPath = GetSaveFileName(System.IO.Path.Combine(newSavedDirectory, System.IO.Path.GetFileName(movieSrcTemp)));

                    // A copy rather than a move: the temp folder is deleted as a whole at the end.
                    // GetSaveFileName keeps this copy from overwriting an earlier download with
                    // the same file name.
                    System.IO.File.Copy(movieSrcTemp, SavedFileFullPath);
                    // ABEMAもDL直後ファイル情報取得
                    if (videoinfos.Extractor == "ABEMA" || videoinfos.Extractor == "A＆G")
                    {
                        videoinfos.StatusText = "ファイル情報取得中";
                        ffmpeg = new FfmpegController();
                        // DL直後再生不能対策
                        ffmpeg.FixFile(SavedFileFullPath);
                        if (videoinfos.MediaType == "MUSIC")
                        {
                            // 無音化
                            videoinfos.StatusText = "変換中";
                            string tempDirectory = System.IO.Path.GetDirectoryName(SavedFileFullPath);
                            string tempFileName = System.IO.Path.GetFileNameWithoutExtension(SavedFileFullPath);
                            string tempConvertFilePath = tempDirectory + "\\" + tempFileName + ".m4a";
                            // 無音化
                            ffmpeg.ConvertNoSync(SavedFileFullPath, tempConvertFilePath, "-vn -acodec copy");
                            System.IO.File.Delete(SavedFileFullPath);
                            SavedFileFullPath = tempConvertFilePath;
                        }
                        // The duration is probed only when it is still the unknown marker "不明".
                        if (videoinfos.Duration == "不明")
                        {
                            // 再生時間取得
                            Ffprobe ffprobe = new Ffprobe();
                            System.TimeSpan exactDuration = await ffprobe.GetDurationAsync(SavedFileFullPath);
                            videoinfos.Duration = exactDuration.ToString();
                        }
                    }


                    videoinfos.StatusText = "サムネイル取得中";
                    // サムネイルを画像サーバーからコピーしてくる
                    string tmpFileName = System.IO.Path.GetFileNameWithoutExtension(SavedFileFullPath);
                    string tmpThumbnailExt = System.IO.Path.GetExtension(videoinfos.Thumbnail);
                    // 拡張子が空だったらjpgは強制
                    if (string.IsNullOrEmpty(tmpThumbnailExt))
                    {
                        // URLs without an extension get ".jpg". An extension carrying a query,
                        // such as ".png?x=1", is cut to ".png".
                        tmpThumbnailExt = ".jpg";
                    }
                    // url?=なのでそれを削除
                    else if (tmpThumbnailExt.Contains("?"))
                    {
                        tmpThumbnailExt = tmpThumbnailExt.Split('?')[0];
                    }
                    // Thumbnails live in an images subfolder named after the saved file, so
                    // a(1).mp4 gets images\a(1) plus the extension.
                    thumbnailFilePath = pathMovieDirectory + "\\images\\" + tmpFileName + tmpThumbnailExt;
                    if (!string.IsNullOrEmpty(videoinfos.Thumbnail))
                    {
                        DownloadImgAsyc.Async(videoinfos.Thumbnail, thumbnailFilePath);
                    }
                    videoinfos.SavedFileFullPath = SavedFileFullPath;

                    //ライブラリに追加する動画リストに追加したら小タイマーが作動してDBに登録してくれる
                    videoinfos.StatusText = "ライブラリに登録中";
                    // Queuing here starts the library timer, so the database write runs in
                    // parallel with the thumbnail, copy and iTunes steps below. SavedFileFullPath
                    // must be set first because the timer reads it.
                    libraryAddList.Add(videoinfos);

                    // 動画の場合
                    if (videoinfos.MediaType == "VIDEO")
                    {
                        // ffmpegのファイル情報取得を兼ねてサムネイル作成
                        ffmpeg.MakeThumbnail(SavedFileFullPath, "240", "136", 10);
                        // サムネイルがなかったらffmpegにお任せ
                        if (!File.Exists(thumbnailFilePath))
                        {
                            // If no downloaded thumbnail exists, the first .jpg found under
                            // images\<thumbnail name>\ is copied into place. A copy failure is
                            // logged and does not stop processing.
                            DirectoryInfo thumbDirInfo = new DirectoryInfo(System.IO.Path.GetDirectoryName(SavedFileFullPath) + "\\images\\" + System.IO.Path.GetFileNameWithoutExtension(thumbnailFilePath)+"\\");
                            FileInfo[] thumbnailFiles = thumbDirInfo.GetFiles("*.jpg", SearchOption.AllDirectories);
                            if (thumbnailFiles.Length > 0)
                            {
                                foreach (FileInfo item in thumbnailFiles)
                                {
                                    try
                                    {
                                        File.Copy(item.FullName, thumbnailFilePath, true);
                                    }
                                    catch(Exception f)
                                    {
                                        // コピーに失敗しても処理を止めない
                                        ErrorLogs.Write(f, "DogaRec.Common.FfmpegController.DownloadprogressFinish.CopyJpeg");
                                    }
                                    break;
                                }
                            }
                        }
                        // コピー
                        if (Settings.Default.doVideoCopyAfterRecord == true)
                        {
                            // Copying and iTunes registration happen only when their settings are
                            // on. An iTunes failure sends an error notification instead of
                            // stopping the method.
                            CopyVideo(SavedFileFullPath, videoinfos);
                        }
                        // itunesに追加
                        if (Settings.Default.doVideoAddItunesAfterRecord == true)
                        {
                            try
                            {
                                iTunes.AddFile(SavedFileFullPath);
                            }
                            catch
                            {
                                SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のiTunes登録に失敗しました。", videoinfos.MediaType, "error", "", videoinfos.MediaType + "のiTunes登録に失敗");
                            }
                        }
                    }
                    else if (videoinfos.MediaType == "MUSIC")
                    {
                        // コピー
                        if (Settings.Default.doMusicCopyAfterRecord == true)
                        {
                            CopyVideo(SavedFileFullPath, videoinfos);
                        }
                        // itunesに追加
                        if (Settings.Default.doMusicAddItunesAfterRecord == true)
                        {
                            try
                            {
                                iTunes.AddFile(SavedFileFullPath);
                            }
                            catch
                            {
                                SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のiTunes登録に失敗しました。", videoinfos.MediaType, "error", "", videoinfos.MediaType + "のiTunes登録に失敗");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any error in the per-file steps ends the loop and is only logged. The temp
                // folder is still deleted below.
                ErrorLogs.Write(e, "DogaRec.Common.FfmpegController.DownloadprogressFinish");
            }
            try
            {
                // ダウンロードディレクトリの削除
                System.IO.Directory.Delete(savedDirectory, true);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "DownloadprogressChanged - Directory.Delete");
            }
        }

        /// <summary>
        /// ダウンロード中リストから削除する
        /// </summary>
        private async void RemoveItemFromDownloadingList(VideoInfos item)
        {
            // While the downloading list's handler is running, the removal is retried every 500 ms
            // until the flag clears. The item is then removed by reference, and a missing item
            // raises no error.
            if (IsDownloadingListChanged)
            {
                await System.Threading.Tasks.Task.Delay(500);
                RemoveItemFromDownloadingList(item);
            }
            else
            {
                try
                {
                    downloadingList.Remove(item);
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "Downloading - RemoveItemFromDownloadingList");
                }
            }
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The row's entry comes from the button's DataContext. Each downloader reference set
            // on it is stopped, and the button is hidden after any stop, so it cannot be pressed
            // twice.
            Button button = ((Button)sender);
            VideoInfos videoinfos = ((VideoInfos)button.DataContext);
            if (videoinfos.youtubeDL != null)
            {
                videoinfos.youtubeDL.StopDownload();
                button.Visibility = Visibility.Hidden;
            }
            if (videoinfos.gyao != null)
            {
                ((Gyao)videoinfos.gyao).StopDownload();
                button.Visibility = Visibility.Hidden;
            }
            if (videoinfos.stream != null)
            {
                ((DogaRec.Video.Stream)videoinfos.stream).StopDownload();
                button.Visibility = Visibility.Hidden;
            }
            if (videoinfos.streamlink != null)
            {
                // streamlink holds either an Abema or an Ag downloader, so the extractor decides
                // the cast. Other extractors with streamlink set only hide the button.
                if (videoinfos.Extractor == "ABEMA")
                {
                    ((Abema)videoinfos.streamlink).StopDownload();
                }
                else if (videoinfos.Extractor == "A＆G")
                {
                    ((Ag)videoinfos.streamlink).StopDownload();
                }
                button.Visibility = Visibility.Hidden;
            }

        }
        /// <summary>
        /// ライブラリ確認ボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LibraryButton_Click(object sender, RoutedEventArgs e)
        {
            // Navigates the video page's frame to the library matching the entry's MediaType;
            // other media types do nothing.
            VideoInfos videoinfos = ((VideoInfos)((Button)sender).DataContext);
            var mainVideoPage = this.mainWindow.VideoPage;
            switch (videoinfos.MediaType)
            {
                case "VIDEO":
                    mainVideoPage.VideoContentFrame.Navigate(mainVideoPage.VideoLibraryPage);
                    break;
                case "MUSIC":
                    mainVideoPage.VideoContentFrame.Navigate(mainVideoPage.MusicLibraryPage);
                    break;
                default:
                    break;
            }
        }

        private void DownloadingTabButton_Click(object sender, RoutedEventArgs e)
        {
            // Selects the tab only if needed. The toggle buttons are then re-synced either way,
            // since clicking a toggle flips its own state.
            if (!DownloadingTab.IsSelected)
            {
                DownloadingTab.IsSelected = true;
            }
            ResetToggleDownloadingTabButton();
        }
        private void DownloadedTabButton_Click(object sender, RoutedEventArgs e)
        {
            if (!DownloadedTab.IsSelected)
            {
                DownloadedTab.IsSelected = true;
            }
            ResetToggleDownloadingTabButton();
        }

        private void DownloadingTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Re-syncs the buttons whenever the selected tab changes by any route, not only
            // through the buttons.
            ResetToggleDownloadingTabButton();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives keyboard focus to PageScrollViewer once the page has loaded.
            PageScrollViewer.Focus();
        }
    }
}
