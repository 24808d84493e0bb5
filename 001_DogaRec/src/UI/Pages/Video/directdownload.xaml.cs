/*
 * Lets the user paste a video URL, optionally with a login, and fetch a list of video entries
 * through a downloader picked by the URL's host. Results go into DownloadlistView with alternating
 * row colors. Each row, or all rows at once, can be handed to the Downloading page reached through
 * the main window, tagged VIDEO or MUSIC, and is then removed here. AddVideo can run on a worker
 * thread, so its list edits go through the Dispatcher. After any insert or removal, the row colors
 * and the bulk-download panel are recomputed. The two collection types and the counter type
 * defined beside the page are not used by it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DogaRec.Common;
using DogaRec.Video;
using Xceed.Wpf.Toolkit;
using System.Threading.Tasks;

namespace DogaRec.UI.Pages.Video
{
    /// <summary>
    /// Registering the collection and a private lock with EnableCollectionSynchronization lets WPF
    /// bindings observe changes made from non-UI threads, provided writers take the same lock.
    /// </summary>
    public class DownloadingCollection : ObservableCollection<VideoDownloader.VideoInfos>
    {
        private object _lockObject = new object();
        public DownloadingCollection()
        {
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(this, _lockObject);
        }
    }

    /// <summary>
    /// Same arrangement as DownloadingCollection, kept as a separate type; each instance registers
    /// its own lock object.
    /// </summary>
    public class DownloadedCollection : ObservableCollection<VideoDownloader.VideoInfos>
    {
        private object _lockObject = new object();
        public DownloadedCollection()
        {
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(this, _lockObject);
        }
    }

    public class DownloadCountNow
    {
        public int Num { get; set; }
        /// <summary>
        /// Wraps the count in full-width parentheses, so Num = 3 gives "（3）".
        /// </summary>
        public string NumText { get { return "（" + Num.ToString() + "）"; } }

        public DownloadCountNow()
        {
            Num = 0;
        }
    }

    /// <summary>
    /// DirectDownload.xaml の相互作用ロジック
    /// </summary>
    public partial class DirectDownload : Page
    {
        // 親ウィンドウ
        private MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

        // ログインパネル表示フラグ
        bool showLoginPanel;

        public DirectDownload()
        {
            InitializeComponent();
        }

        #region メソッド

        /// <summary>
        /// オブジェクト非同期追加処理
        /// </summary>
        /// <param name="videoinfosList">オブジェクトリスト</param>
        public async void AddVideoAsync(List<VideoDownloader.VideoInfos> videoinfosList)
        {
            // 非同期タスク実行
            await Task.Run(() =>
            {
                // オブジェクト追加処理
                AddVideo(videoinfosList);
            });
        }

        /// <summary>
        /// オブジェクト追加処理
        /// </summary>
        /// <param name="videoinfosList">オブジェクトリスト</param>
        public void AddVideo(List<VideoDownloader.VideoInfos> videoinfosList)
        {
            // This runs on a worker thread when called from AddVideoAsync, so each row color and
            // insert is marshalled to the UI thread. Inserting at index 0 reverses the input order:
            // a list [a, b, c] shows c at the top.
            foreach (VideoDownloader.VideoInfos videoinfos in videoinfosList)
            {
                // ListView追加処理
                this.Dispatcher.Invoke(() =>
                    {
                        // ListView背景色セット
                        videoinfos.BackgroundColor = SetRowColor();

                        // 取得動画リストに追加
                        DownloadlistView.Items.Insert(0, videoinfos);
                    });
            }

            // ListView背景色再セット
            this.Dispatcher.Invoke(() =>
                {
                    // Runs once after the whole batch, so colors are recomputed across every row,
                    // including rows that were present before this call.
                    ResetListViewBackGround();
                    ResetAllDownloadPanel();
                });
        }

        /// <summary>
        /// 動画情報DL処理
        /// </summary>
        /// <param name="videoinfos">動画情報</param>
        private void AddDownload(VideoDownloader.VideoInfos videoinfos)
        {
            // The cast assumes the main window's VideoPage.DownloadingPage is a Downloading
            // instance.
            Downloading downloading = mainWindow.VideoPage.DownloadingPage as Downloading;

            // An item already queued is not added again, but the row is still removed below, so
            // clicking download on a duplicate only clears it from this list.
            if (!downloading.IsDupDownloadingItem(videoinfos))
            {
                // ダウンロードリストに追加
                downloading.AddDownload(videoinfos);
            }

            // 取得動画リストから削除
            DownloadlistView.Items.Remove(videoinfos);
            // Removing a row shifts the rows after it, so colors are recomputed to keep the
            // alternation.
            ResetListViewBackGround();
            ResetAllDownloadPanel();
        }

        /// <summary>
        /// 動画情報取得
        /// </summary>
        private async void GetVideo(string id = "", string pwd = "")
        {
            // ローディング表示
            NowLoading.Background = (SolidColorBrush)new BrushConverter().ConvertFromString(SetRowColor());
            // The overlay takes the color the next inserted row would get. It is shown before
            // validation, so the invalid-URL return below must hide it again.
            NowLoading.Visibility = Visibility.Visible;

            // This one YoutubeDL instance serves every host branch except abema.tv.
            VideoDownloader.YoutubeDL youtubeDL = new VideoDownloader.YoutubeDL();

            // URL形式チェック
            Uri uriResult;
            // Only absolute URIs pass; text with no scheme fails here and shows the error dialog.
            if (!Uri.TryCreate(UrlTextBox.Text, UriKind.Absolute, out uriResult))
            {
                System.Windows.MessageBox.Show("URLが正しくありません。" + Environment.NewLine + "入力された動画URLを再度ご確認ください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                NowLoading.Visibility = Visibility.Hidden;
                return;
            }

            List<VideoDownloader.VideoInfos> videoinfosList;

            if (uriResult.Host.Contains(".youtube."))
            {
                // プレイリスト対応
                Uri targetUri = uriResult;
                // For watch URLs the "list" parameter is removed so the request names the single
                // video rather than its playlist; other YouTube paths are passed unchanged.
                if (uriResult.AbsolutePath.Contains("watch"))
                {
                    var query = HttpUtility.ParseQueryString(string.Empty);
                    var originalQuerySource = HttpUtility.ParseQueryString(uriResult.Query);
                    // Every key except "list" is copied with its value, e.g.
                    // "?v=abc&list=PL1&t=30" becomes "?v=abc&t=30".
                    foreach (string param in HttpUtility.ParseQueryString(uriResult.Query))
                    {
                        if (param != "list")
                        {
                            query.Add(param, originalQuerySource[param]);
                        }
                    }

                    // GetLeftPart(UriPartial.Path) keeps scheme, host, port and path and drops the
                    // old query and fragment before the filtered query is attached.
                    var builder = new UriBuilder(uriResult.GetLeftPart(UriPartial.Path))
                    {
                        Query = query.ToString()
                    };
                    targetUri = builder.Uri;
                }

                // Typed credentials are used only when both fields are non-empty; otherwise the
                // saved YouTube account from settings is used, with its stored password decrypted
                // first.
                if (!String.IsNullOrEmpty(id) && !String.IsNullOrEmpty(pwd))
                {
                    videoinfosList = await youtubeDL.GetVideoInfosTaskAsync(targetUri.AbsoluteUri, id, pwd);
                }
                else
                {
                    videoinfosList = await youtubeDL.GetVideoInfosTaskAsync(targetUri.AbsoluteUri, Properties.Settings.Default.youtubeEmail, Common.EncryptDecryptString.DecryptString(Properties.Settings.Default.youtubePass, "DogaRec.youtubepass"));
                }
            }
            else if (uriResult.Host.Contains(".nicovideo.jp"))
            {
                // Same credential choice as the YouTube branch, using the saved niconico settings;
                // the URL is passed without rewriting.
                if (!String.IsNullOrEmpty(id) && !String.IsNullOrEmpty(pwd))
                {
                    videoinfosList = await youtubeDL.GetVideoInfosTaskAsync(uriResult.AbsoluteUri, id, pwd);
                }
                else
                {
                    videoinfosList = await youtubeDL.GetVideoInfosTaskAsync(uriResult.AbsoluteUri, Properties.Settings.Default.nicoEmail, Common.EncryptDecryptString.DecryptString(Properties.Settings.Default.nicoPass, "DogaRec.nicopass"));
                }
            }
            else if (uriResult.Host.Contains("gyao.yahoo.co.jp"))
            {
                // Always requested with empty credentials, ignoring anything typed into the login
                // panel.
                videoinfosList = await youtubeDL.GetVideoInfosTaskAsync(uriResult.AbsoluteUri, "", "");
            }
            else if (uriResult.Host.Contains("abema.tv"))
            {
                Abema abemaDownloader = new Abema();
                // abema.tv uses the separate Abema downloader, which takes only the URL.
                videoinfosList = await abemaDownloader.GetVideoInfosTaskAsync(uriResult.AbsoluteUri);
            }
            else
            {
                // Any other host gets whatever was typed, which may be empty strings.
                videoinfosList = await youtubeDL.GetVideoInfosTaskAsync(uriResult.AbsoluteUri, id, pwd);
            }

            // An empty result shows a notice but does not return, so the empty list is still
            // passed on. AddVideoAsync is not awaited, so the overlay can hide before the rows
            // appear.
            if (videoinfosList.Count == 0)
            {
                System.Windows.MessageBox.Show("動画が見つかりませんでした。 動画のURLが正しいかご確認ください。" + Environment.NewLine + "もしくは設定にて動画配信サービスのアカウント情報が正しく設定されているかご確認ください。", "通知", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // 取得動画リストに追加
            AddVideoAsync(videoinfosList);

            // ローディング非表示
            NowLoading.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// ListView背景色設定処理
        /// </summary>
        /// <returns>ListView背景色</returns>
        private string SetRowColor()
        {
            // 確認用背景色
            string backGroundColor = "#FFF3F3F3";

            // 先頭行の背景色取得
            if (DownloadlistView.Items.Count > 0 && (DownloadlistView.Items[0] as VideoDownloader.VideoInfos).BackgroundColor == backGroundColor)
            {
                // New rows are inserted at index 0, so this returns the opposite of the current
                // top row's color. An empty list, or a white top row, gives the gray value.
                backGroundColor = "#FFFFFFFF";
            }

            return backGroundColor;
        }

        /// <summary>
        /// ListView背景色設定処理
        /// </summary>
        private void ResetListViewBackGround()
        {
            // BeginInvoke queues the recolor behind the current dispatcher work instead of running
            // it inline.
            DownloadlistView.Dispatcher.BeginInvoke(new Action(() =>
            {
                bool isBackGroundWhite;
                // The starting color is chosen by parity so the bottom row is always gray: 3 rows
                // give gray, white, gray, and 2 rows give white, gray.
                if (DownloadlistView.Items.Count % 2 == 1)
                {
                    isBackGroundWhite = true;
                }
                else
                {
                    isBackGroundWhite = false;
                }

                foreach (VideoDownloader.VideoInfos videoinfos in DownloadlistView.Items)
                {
                    if (isBackGroundWhite)
                    {
                        videoinfos.BackgroundColor = "#FFF3F3F3";
                        isBackGroundWhite = false;
                    }
                    else
                    {
                        videoinfos.BackgroundColor = "#FFFFFFFF";
                        isBackGroundWhite = true;
                    }
                }
            }));
        }

        /// <summary>
        /// 全ダウンロード用パネル再設定処理
        /// </summary>
        private void ResetAllDownloadPanel()
        {
            // The all-download panel is shown only with two or more rows; with zero or one row it
            // is hidden.
            if (DownloadlistView.Items.Count >= 2)
            {
                AllDownloadPanel.Visibility = Visibility.Visible;
            }
            else
            {
                AllDownloadPanel.Visibility = Visibility.Hidden;
            }
        }

        #endregion


        #region イベント

        /// <summary>
        /// 動画情報取得ボタン押下処理
        /// </summary>
        private void GetVideoButton_Click(object sender, RoutedEventArgs e)
        {
            // Empty login fields make GetVideo fall back to the saved accounts for YouTube and
            // niconico.
            GetVideo(IdTextBox.Text, PwdTextBox.Password);
        }

        /// <summary>
        /// 動画URL入力欄キーダウン処理
        /// </summary>
        private void UrlTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key starts a fetch; other keys are left alone.
            if (e.Key == Key.Return)
            {
                GetVideo(IdTextBox.Text, PwdTextBox.Password);
            }
        }

        /// <summary>
        /// 入力リセットボタン押下処理
        /// </summary>
        private void ResetVideoButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the URL and the list are cleared; the login fields keep their values.
            UrlTextBox.Text = "";

            // 取得動画リストクリア
            DownloadlistView.Items.Clear();
            ResetAllDownloadPanel();
            ResetListViewBackGround();
        }

        /// <summary>
        /// 削除ボタン押下処理
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The cast requires the clicked button's DataContext to be the row's VideoInfos.
            VideoDownloader.VideoInfos videoinfos = (VideoDownloader.VideoInfos)((Button)sender).DataContext;

            // 取得動画リストから削除
            DownloadlistView.Items.Remove(videoinfos);
            ResetAllDownloadPanel();
            ResetListViewBackGround();
        }

        /// <summary>
        /// 動画のみダウンロードボタン押下処理
        /// </summary>
        private void VideoDownloadButton_Click(object sender, RoutedEventArgs e)
        {
            VideoDownloader.VideoInfos videoinfos = (VideoDownloader.VideoInfos)((Button)sender).DataContext;

            // The media type is set on the row object itself before that same object is handed to
            // the Downloading page.
            videoinfos.MediaType = "VIDEO";

            // 動画情報DL処理
            AddDownload(videoinfos);
        }

        /// <summary>
        /// 音楽のみダウンロードボタン押下処理
        /// </summary>
        private void MusicDownloadButton_Click(object sender, RoutedEventArgs e)
        {
            VideoDownloader.VideoInfos videoinfos = (VideoDownloader.VideoInfos)((Button)sender).DataContext;

            // Same as the video button, but the row is tagged MUSIC.
            videoinfos.MediaType = "MUSIC";

            // 動画情報DL処理
            AddDownload(videoinfos);
        }

        /// <summary>
        /// 動画全てダウンロードボタン押下処理
        /// </summary>
        private void VideoAllDownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Rows are copied out first because AddDownload removes each one from
            // DownloadlistView.Items, and removing items while enumerating Items would break the
            // foreach.
            List<VideoDownloader.VideoInfos> videoinfosList = new List<VideoDownloader.VideoInfos>();

            // 終了行までループ
            foreach (VideoDownloader.VideoInfos videoinfos in DownloadlistView.Items)
            {
                videoinfos.MediaType = "VIDEO";
                videoinfosList.Add(videoinfos);
            }

            foreach (VideoDownloader.VideoInfos videoinfos in videoinfosList)
            {
                // 動画情報DL処理
                AddDownload(videoinfos);
            }
        }

        /// <summary>
        /// 音楽全てダウンロードボタン押下処理
        /// </summary>
        private void MusicAllDownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Same copy-then-process pattern as the video variant, with every row tagged MUSIC.
            List<VideoDownloader.VideoInfos> videoinfosList = new List<VideoDownloader.VideoInfos>();

            // 終了行までループ
            foreach (VideoDownloader.VideoInfos videoinfos in DownloadlistView.Items)
            {
                videoinfos.MediaType = "MUSIC";
                videoinfosList.Add(videoinfos);
            }

            foreach (VideoDownloader.VideoInfos videoinfos in videoinfosList)
            {
                // 動画情報DL処理
                AddDownload(videoinfos);
            }
        }

        /// <summary>
        /// ホイール回転時の挙動を制御する
        /// </summary>
        private void DownloadlistView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Re-raising a fresh bubbling MouseWheel event on the parent hands scrolling to the
            // outer page instead of the ListView. The parent must be a UIElement, or the
            // RaiseEvent call fails.
            if (!e.Handled)
            {
                //マウスホイールのイベントを横取りしてScrollViewerに投げる
                e.Handled = true;
                var e2 = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                e2.RoutedEvent = UIElement.MouseWheelEvent;
                e2.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(e2);
            }
        }

        /// <summary>
        /// ログインパネル表示切替処理
        /// </summary>
        private void LoginSwitchPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // showLoginPanel starts false, so the first click shows the panel and sets the mark to
            // "－". Later clicks alternate.
            if (showLoginPanel)
            {
                LoginPanel.Visibility = Visibility.Hidden;
                LoginPanelVisibilityMark.Text = "＋";
                showLoginPanel = false;
            }
            else
            {
                LoginPanel.Visibility = Visibility.Visible;
                LoginPanelVisibilityMark.Text = "－";
                showLoginPanel = true;
            }
        }

        /// <summary>
        /// ログインクリアボタン押下処理
        /// </summary>
        private void LoginClearButton_Click(object sender, RoutedEventArgs e)
        {
            // After clearing, a fetch falls back to the saved accounts.
            IdTextBox.Text = "";
            PwdTextBox.Password = "";
        }

        /// <summary>
        /// よくある質問#youtubeリンク押下処理
        /// </summary>
        private void FAQ_DDL_Youtube_Click(object sender, RoutedEventArgs e)
        {
            // Each FAQ handler opens a help page anchored to one service; the Bilibili handler
            // opens the page with no anchor.
            Common.WebBrowser.Open("https://help.example/howto/douga_geturl/#youtube");
        }

        /// <summary>
        /// よくある質問#niconicoリンク押下処理
        /// </summary>
        private void FAQ_DDL_Nico_Click(object sender, RoutedEventArgs e)
        {
            Common.WebBrowser.Open("https://help.example/howto/douga_geturl/#nico");
        }

        /// <summary>
        /// よくある質問#facebookリンク押下処理
        /// </summary>
        private void FAQ_DDL_Facebook_Click(object sender, RoutedEventArgs e)
        {
            Common.WebBrowser.Open("https://help.example/howto/douga_geturl/#fb");
        }

        /// <summary>
        /// よくある質問#twitterリンク押下処理
        /// </summary>
        private void FAQ_DDL_Twitter_Click(object sender, RoutedEventArgs e)
        {
            Common.WebBrowser.Open("https://help.example/howto/douga_geturl/#twitter");
        }

        /// <summary>
        /// よくある質問#Instagramリンク押下処理
        /// </summary>
        private void FAQ_DDL_Insta_Click(object sender, RoutedEventArgs e)
        {
            Common.WebBrowser.Open("https://help.example/howto/douga_geturl/#insta");
        }

        /// <summary>
        /// よくある質問#FAQ_DDL_Bilibiliリンク押下処理
        /// </summary>
        private void FAQ_DDL_Bilibili_Click(object sender, RoutedEventArgs e)
        {
            Common.WebBrowser.Open("https://help.example/howto/douga_geturl/");
        }

        /// <summary>
        /// ダイレクトダウンロード画面表示時処理
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the page's scroll viewer on every load. The page type name and the
            // main window's physicalAddress are then sent for analytics.
            PageScrollViewer.Focus();

            // アクセス解析
            WebAnalytics.Send(this.GetType().Name, mainWindow.physicalAddress);
        }

        #endregion
    }
}
