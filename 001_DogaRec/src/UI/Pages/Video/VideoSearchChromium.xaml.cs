/*
 * A WPF page that hosts a WebView2 browser and decides, for each page shown, whether the download
 * buttons can be offered. CheckNewAddress puts both buttons into a loading state and picks an
 * extractor by host: the YoutubeDL downloader for most sites, and dedicated classes for two. It
 * then hands the VideoInfos list to SetDownloadButton, which stores it in each button's Tag.
 * Meanwhile every web request passes through CheckRequestUrl, which on one site collects playlist
 * request URLs into detectedStreamVideoinfosList as a fallback list. The click handlers read the
 * Tag: a single item is queued through DownloadAdd, and several go to the direct download page.
 */
using DogaRec.Common;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Management;
using System.Net.Http;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using VideoDownloader;
using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using TextBox = System.Windows.Controls.TextBox;
using ComboBox = System.Windows.Controls.ComboBox;
using CheckBox = System.Windows.Controls.CheckBox;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Documents;
using Microsoft.Web.WebView2.Wpf;
using TaskScheduler = System.Threading.Tasks.TaskScheduler;

namespace DogaRec.UI.Pages.Video {
    public partial class VideoSearchChromium : Page {
        /// <summary>
        /// Resolved once at construction. The page depends on it for the cache folder, the video
        /// sub-pages and the physical address sent to analytics, so the main window must already be
        /// set when this page is created.
        /// </summary>
        private MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// Start page. CheckNewAddress skips detection for it only on an exact AbsoluteUri match,
        /// and SourceChanged uses it as the connectivity probe target.
        /// </summary>
        private readonly string urlHome = "https://home.videoportal.example/mvm/";
        /// <summary>
        /// Kept current by TitleChanged. CheckRequestUrl takes the text before the first full-width
        /// bar, so "Show A｜Site" yields "Show A".
        /// </summary>
        private string pageTitle = "";
        /// <summary>
        /// Replaced on every CheckNewAddress after CancelGetVideoInfos is called on the old
        /// instance, so each address check uses its own downloader.
        /// </summary>
        private VideoDownloader.YoutubeDL videoDownloader = new VideoDownloader.YoutubeDL();
        /// <summary>
        /// Holds the URLs whose lookup is in progress. Each branch adds its URL before awaiting and
        /// removes it after, and the list is cleared in the constructor and again in Page_Loaded.
        /// </summary>
        private List<string> checkingAddressList = new List<string>();

        public VideoSearchChromium() {
            InitializeComponent();
            InitializeWebView2();
            checkingAddressList.Clear();

            //イベントを登録
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

        /// <summary>
        /// Declared async void so the constructor can start it without awaiting. CoreWebView2 is
        /// null until EnsureCoreWebView2Async completes, so handlers are attached and the home page
        /// loaded only after it. The user data folder is the main window's cache folder.
        /// </summary>
        private async void InitializeWebView2() {
            CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(userDataFolder: mainWindow.CacheFolderPath);
            await WebView_VideoSearch.EnsureCoreWebView2Async(env);

            WebView_VideoSearch.CoreWebView2.DocumentTitleChanged += WebView_VideoSearch_TitleChanged;
            // ページの通信 (配信のプレイリスト) を CheckRequestUrl に渡す
            WebView_VideoSearch.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            // The "*" filter with context All makes WebResourceRequested fire for every request.
            // Only the URI string is forwarded, and RequestUrlChanged runs it on the UI thread.
            WebView_VideoSearch.CoreWebView2.WebResourceRequested += (s, e) => WebView_VideoSearch_RequestUrlChanged(s, e.Request.Uri);

            //homeを読み込み
            WebView_VideoSearch.Source = new Uri(urlHome);
        }

        /// <summary>
        /// Limits the "already downloading" message to one per click; both click handlers reset it
        /// before calling DownloadAdd.
        /// </summary>
        private bool isDupDownloadMessaged = false;
        /// <summary>
        /// Compares VideoUrl against every entry in the downloading page's list, and any match
        /// returns without queuing. Otherwise it sets the media type on the passed object, queues
        /// it, and disables only the button for that media type.
        /// </summary>
        private void DownloadAdd(VideoInfos videoinfos, string mediatype) {
            Downloading downloadPage = (Downloading)mainWindow.VideoPage.DownloadingPage;

            try {
                foreach (VideoInfos downloadingVideoInfos in downloadPage.downloadingList) {
                    if (downloadingVideoInfos.VideoUrl == videoinfos.VideoUrl) {
                        if (!isDupDownloadMessaged) {
                            MessageBox.Show("現在ダウンロード中の動画です");
                            isDupDownloadMessaged = true;
                        }
                        return;
                    }
                }

                // The object being modified is the one held in both buttons' shared Tag list, so
                // the entry the other button would queue changes too.
                videoinfos.MediaType = mediatype;
                downloadPage.AddDownload(videoinfos);
                ChangeDownloadButtonImage("disable", videoinfos.MediaType);
            } catch (Exception er) {
                ErrorLogs.Write(er, "DogaRec.UI.Pages.Video.VideoSearchChromium.DownloadAdd");
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and it must catch its own exceptions.
        /// Both buttons are disabled and the fallback stream list is replaced before any lookup
        /// starts, which drops streams detected on the previous page. CheckRequestUrl can refill
        /// the list while the lookup is awaited.
        /// </summary>
        public async void CheckNewAddress() {
            //ダウンロード停止
            DownloadVideoButton.IsEnabled = false;
            DownloadMusicButton.IsEnabled = false;

            //検出状態を解除
            BrowserNotificationPanel.Visibility = Visibility.Collapsed;
            detectedStreamVideoinfosList = new List<VideoInfos>();

            // The source is captured before any await so the result can later be compared with the
            // page the browser still shows.
            string checkUrl = WebView_VideoSearch.CoreWebView2.Source.ToString();
            try {
                videoDownloader.CancelGetVideoInfos();
                videoDownloader = new YoutubeDL();

                // A source that is not an absolute URI ends the check with both buttons disabled
                // and their images unchanged.
                if (Uri.TryCreate(checkUrl, UriKind.Absolute, out Uri checkUri)) {
                    UrlTextBox.Text = checkUrl;

                    ChangeDownloadButtonImage("checking", "VIDEO");
                    ChangeDownloadButtonImage("checking", "MUSIC");
                    if (checkUri.AbsoluteUri == urlHome) {
                        SetDownloadButton(new List<VideoInfos>());
                        return;
                    }

                    List<VideoInfos> videoinfos;
                    // Hosts are matched by substring, so any subdomain containing the fragment
                    // takes the branch.
                    if (checkUri.Host.Contains(".youtube.")) {
                        // On watch pages the list parameter is dropped and all others are kept in
                        // order, so the single video is looked up rather than its playlist:
                        // watch?v=abc&list=PL1&t=5 becomes watch?v=abc&t=5.
                        if (checkUri.AbsolutePath.Contains("watch")) {
                            NameValueCollection new_queries = HttpUtility.ParseQueryString(string.Empty);
                            NameValueCollection queries = HttpUtility.ParseQueryString(checkUri.Query);
                            foreach (string query in HttpUtility.ParseQueryString(checkUri.Query)) {
                                if (query != "list") {
                                    new_queries.Add(query, queries[query]);
                                }
                            }
                            UriBuilder newUri = new UriBuilder(checkUri.GetLeftPart(UriPartial.Path));
                            newUri.Query = new_queries.ToString();
                            checkUrl = newUri.Uri.AbsoluteUri;
                        } else if ((checkUri.AbsoluteUri == "https://www.youtube.com/") || (checkUri.AbsoluteUri == "https://www.youtube.com/?hl=ja&gl=JP")) {
                            SetDownloadButton(new List<VideoInfos>());
                            return;
                        }
                        // The stored password is decrypted before the call. A null result ends the
                        // check here; otherwise the buttons are set at once, and the code then
                        // continues to the shared steps below.
                        videoinfos = await videoDownloader.GetVideoInfosTaskAsync(checkUrl, Properties.Settings.Default.youtubeEmail, EncryptDecryptString.DecryptString(Properties.Settings.Default.youtubePass, "DogaRec.youtubepass"));
                        if (videoinfos == null) return;
                        SetDownloadButton(videoinfos);
                    } else if (checkUri.Host.Contains(".nicovideo.jp")) {
                        checkingAddressList.Add(checkUrl);

                        // The lookup is anonymous when either the email or the password setting is
                        // empty; otherwise the stored password is decrypted for the call.
                        if ((String.IsNullOrEmpty(Properties.Settings.Default.nicoEmail)) || (String.IsNullOrEmpty(Properties.Settings.Default.nicoPass))) {
                            videoinfos = await videoDownloader.GetVideoInfosTaskAsync(checkUrl, "", "");
                        } else {
                            videoinfos = await videoDownloader.GetVideoInfosTaskAsync(checkUrl, Properties.Settings.Default.nicoEmail, EncryptDecryptString.DecryptString(Properties.Settings.Default.nicoPass, "DogaRec.nicopass"));
                        }

                        checkingAddressList.Remove(checkUrl);
                    } else if (checkUri.Host.Contains("gyao.yahoo.co.jp")) {
                        checkingAddressList.Add(checkUrl);
                        videoinfos = await videoDownloader.GetVideoInfosTaskAsync(checkUrl, "", "");
                        checkingAddressList.Remove(checkUrl);
                    } else if (checkUri.Host.Contains("tver.jp")) {
                        checkingAddressList.Add(checkUrl);
                        videoinfos = await videoDownloader.GetVideoInfosTaskAsync(checkUrl, "", "");
                        checkingAddressList.Remove(checkUrl);
                    } else if (checkUri.Host.Contains("abema.tv")) {
                        checkingAddressList.Add(checkUrl);

                        DogaRec.Video.Abema abema = new DogaRec.Video.Abema();
                        // This extractor gets the absolute URI, which is what the Abema class
                        // receives.
                        videoinfos = await abema.GetVideoInfosTaskAsync(checkUri.AbsoluteUri);

                        checkingAddressList.Remove(checkUrl);
                    } else if ((checkUri.AbsoluteUri.Contains("www.joqr.co.jp/ag/")) || (checkUri.AbsoluteUri.Contains("www.uniqueradio.jp/agplayer5/player.php"))) {
                        checkingAddressList.Add(checkUrl);

                        DogaRec.Video.Ag ag = new DogaRec.Video.Ag();
                        // The Ag class is called without any URL; only the host and path matched
                        // above select it.
                        videoinfos = await ag.GetVideoInfosTaskAsync();

                        checkingAddressList.Remove(checkUrl);
                    } else {
                        // Any other host goes to the generic downloader without credentials.
                        checkingAddressList.Add(checkUrl);
                        videoinfos = await videoDownloader.GetVideoInfosTaskAsync(checkUrl, "", "");
                        checkingAddressList.Remove(checkUrl);
                    }

                    //検出配信があったらそれを用いる
                    if ((videoinfos.Count <= 0) && (detectedStreamVideoinfosList.Count >= 1)) {
                        videoinfos = detectedStreamVideoinfosList;
                    }

                    // The result is shown only if the browser is still on the checked URL; after
                    // navigating away, a newer check owns the buttons. A watch URL rebuilt above
                    // may no longer equal the source, and its results were already shown by the
                    // earlier SetDownloadButton call.
                    if (checkUrl == WebView_VideoSearch.CoreWebView2.Source) {
                        SetDownloadButton(videoinfos);
                    }
                }
            } catch (Exception er) {
                ErrorLogs.Write(er, "DogaRec.UI.Pages.Video.VideoSearchChromium.CheckNewAddress");
            }
        }


        /// <summary>
        /// Both buttons get the same list instance in Tag. An empty list disables both and leaves
        /// the previous Tag in place.
        /// </summary>
        private void SetDownloadButton(List<VideoInfos> videoinfosList) {
            if (videoinfosList.Count > 0) {
                ChangeDownloadButtonImage("enable", "VIDEO");
                ChangeDownloadButtonImage("enable", "MUSIC");

                DownloadVideoButton.Tag = videoinfosList;
                DownloadMusicButton.Tag = videoinfosList;
            } else {
                ChangeDownloadButtonImage("disable", "VIDEO");
                ChangeDownloadButtonImage("disable", "MUSIC");
            }
        }

        /// <summary>
        /// Replaced with a new list by each CheckNewAddress and filled by CheckRequestUrl as
        /// requests arrive.
        /// </summary>
        private List<VideoInfos> detectedStreamVideoinfosList;
        /// <summary>
        /// Runs on the UI thread for every request the page makes. Only .m3u8 requests count, and
        /// only while the page source contains the site host checked here. Each master or chunklist
        /// playlist becomes a VideoInfos with the request URL, a fixed extractor name and the
        /// trimmed page title. The same URL requested twice is added twice.
        /// </summary>
        private void CheckRequestUrl(string url) {
            try {
                if ((WebView_VideoSearch.CoreWebView2.Source.Contains("//tver.jp/")) && (url.Contains(".m3u8"))) {
                    if (url.Contains("master.m3u8") || url.Contains("chunklist.m3u8")) {
                        VideoInfos detectedStreamVideoinfos = new VideoInfos();
                        detectedStreamVideoinfos.VideoUrl = url;

                        detectedStreamVideoinfos.Extractor = "tver.jp";

                        string title = pageTitle.Split('｜')[0].Trim();
                        detectedStreamVideoinfos.Title = title;
                        detectedStreamVideoinfosList.Add(detectedStreamVideoinfos);
                    }

                    // Once the list is non-empty the buttons are enabled with it, even while
                    // CheckNewAddress still shows the loader. A later non-empty extractor result
                    // replaces it through SetDownloadButton.
                    if (detectedStreamVideoinfosList.Count > 0) {
                        DownloadVideoButton.Tag = detectedStreamVideoinfosList;
                        DownloadMusicButton.Tag = detectedStreamVideoinfosList;
                        ChangeDownloadButtonImage("enable", "VIDEO");
                        ChangeDownloadButtonImage("enable", "MUSIC");
                    }
                }
            } catch (Exception er) {
                ErrorLogs.Write(er, "DogaRec.UI.Pages.Video.VideoSearchChromium.CheckRequestUrl");
            }
        }

        /// <summary>
        /// Finds the image named _image in each button's applied control template. Mode selects the
        /// off, normal or loading image and the enabled state, and mediatype selects the button;
        /// for example, ("checking", "VIDEO") shows the animated loader on the video button and
        /// disables it. An unknown mode or type changes nothing.
        /// </summary>
        private void ChangeDownloadButtonImage(string mode, string mediatype) {
            try {
                System.Windows.Controls.Image imageVideo = (System.Windows.Controls.Image)DownloadVideoButton.Template.FindName("_image", DownloadVideoButton);
                System.Windows.Controls.Image imageMusic = (System.Windows.Controls.Image)DownloadMusicButton.Template.FindName("_image", DownloadMusicButton);
                switch (mode) {
                    case "disable":
                        if (mediatype == "VIDEO") {
                            WpfAnimatedGif.ImageBehavior.SetAnimatedSource(imageVideo, new BitmapImage(new Uri("pack://application:,,,/DogaRec;component/Images/webbrowser/download_video_off.png", UriKind.RelativeOrAbsolute)));
                            DownloadVideoButton.IsEnabled = false;
                        }
                        if (mediatype == "MUSIC") {
                            WpfAnimatedGif.ImageBehavior.SetAnimatedSource(imageMusic, new BitmapImage(new Uri("pack://application:,,,/DogaRec;component/Images/webbrowser/download_music_off.png", UriKind.RelativeOrAbsolute)));
                            DownloadMusicButton.IsEnabled = false;
                        }
                        break;
                    case "enable":
                        if (mediatype == "VIDEO") {
                            WpfAnimatedGif.ImageBehavior.SetAnimatedSource(imageVideo, new BitmapImage(new Uri("pack://application:,,,/DogaRec;component/Images/webbrowser/download_video.png", UriKind.RelativeOrAbsolute)));
                            DownloadVideoButton.IsEnabled = true;
                        }
                        if (mediatype == "MUSIC") {
                            WpfAnimatedGif.ImageBehavior.SetAnimatedSource(imageMusic, new BitmapImage(new Uri("pack://application:,,,/DogaRec;component/Images/webbrowser/download_music.png", UriKind.RelativeOrAbsolute)));
                            DownloadMusicButton.IsEnabled = true;
                        }
                        break;
                    case "checking":
                        if (mediatype == "VIDEO") {
                            WpfAnimatedGif.ImageBehavior.SetAnimatedSource(imageVideo, new BitmapImage(new Uri("pack://application:,,,/DogaRec;component/Images/common/ajax-loader.gif", UriKind.RelativeOrAbsolute)));
                            DownloadVideoButton.IsEnabled = false;
                        }
                        if (mediatype == "MUSIC") {
                            WpfAnimatedGif.ImageBehavior.SetAnimatedSource(imageMusic, new BitmapImage(new Uri("pack://application:,,,/DogaRec;component/Images/common/ajax-loader.gif", UriKind.RelativeOrAbsolute)));
                            DownloadMusicButton.IsEnabled = false;
                        }
                        break;
                }
            } catch (Exception er) {
                ErrorLogs.Write(er, "DogaRec.UI.Pages.Video.VideoSearchChromium.ChangeDownloadButtonImage");
            }
        }
        #region "イベント"
        /// <summary>
        /// Starts the indeterminate progress bar and syncs the Back and Forward buttons with the
        /// browser history, making all changes on the UI thread through Invoke.
        /// </summary>
        private void WebView_VideoSearch_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e) {
            this.Dispatcher.Invoke((Action)(() => {
                LoadingProgressBar.IsIndeterminate = true;
                RefreshButton.IsEnabled = true;
                if (WebView_VideoSearch.CanGoBack) {
                    BackButton.IsEnabled = true;
                } else {
                    BackButton.IsEnabled = false;
                }
                if (WebView_VideoSearch.CanGoForward) {
                    ForwardButton.IsEnabled = true;
                } else {
                    ForwardButton.IsEnabled = false;
                }
            }));
        }

        /// <summary>
        /// Recomputes Back and Forward now that the navigation is in history, then stops the
        /// progress bar.
        /// </summary>
        private void WebView_VideoSearch_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e) {
            this.Dispatcher.Invoke((Action)(() => {
                RefreshButton.IsEnabled = true;
                if (WebView_VideoSearch.CanGoBack) {
                    BackButton.IsEnabled = true;
                } else {
                    BackButton.IsEnabled = false;
                }
                if (WebView_VideoSearch.CanGoForward) {
                    ForwardButton.IsEnabled = true;
                } else {
                    ForwardButton.IsEnabled = false;
                }
                LoadingProgressBar.IsIndeterminate = false;
            }));
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e) {
        }

        /// <summary>
        /// Connectivity is probed against the home URL on the calling thread before anything is
        /// dispatched. CheckNewAddress writes the URL it checks into UrlTextBox, so matching text
        /// means that source was already handled and is skipped. When offline, a fixed message is
        /// shown in the notification panel instead; the close button or the next CheckNewAddress
        /// hides it.
        /// </summary>
        private void WebView_VideoSearch_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e) {
            if (NetworkAvailabe.IsInternetConnected(urlHome)) {
                this.Dispatcher.Invoke((Action)(() => {
                    if (UrlTextBox.Text != WebView_VideoSearch.CoreWebView2.Source) {
                        try {
                            CheckNewAddress();
                        } catch (Exception er) {
                            ErrorLogs.Write(er, "DogaRec.UI.Pages.Video.VideoSearchChromium.WebView_VideoSearch_SourceChanged");
                        }
                    }
                }));
            } else {
                this.Dispatcher.Invoke((Action)(() => {
                    try {
                        Run run = new Run("インターネット接続が無い、もしくはサーバーの応答がありません");
                        BrowserNotificationText.Inlines.Clear();
                        BrowserNotificationText.Inlines.Add(run);
                        BrowserNotificationPanel.Visibility = System.Windows.Visibility.Visible;
                    } catch (Exception er) {
                        ErrorLogs.Write(er, "DogaRec.UI.Pages.Video.VideoSearchChromium.WebView_VideoSearch_SourceChanged");
                    }
                }));
            }
        }

        /// <summary>
        /// Supplies the title that CheckRequestUrl attaches to sniffed playlist entries.
        /// </summary>
        private void WebView_VideoSearch_TitleChanged(object sender, object e) {
            pageTitle = WebView_VideoSearch.CoreWebView2.DocumentTitle;
        }

        private void DownloadprogressChanged(string allinfo, string taskname, double progress, string maxSize, string downloadedSize, string eta) {
            if (taskname == "download") {

            } else if (taskname == "ffmpeg") {

            } else if (taskname == "finished") {

            }
        }

        /// <summary>
        /// Tag holds the list from SetDownloadButton or CheckRequestUrl. Exactly one entry is
        /// queued directly as VIDEO; otherwise the direct download page is opened and handed the
        /// whole list. Resetting the flag lets this click show its duplicate warning again.
        /// </summary>
        private void DownloadVideoButton_Click(object sender, RoutedEventArgs e) {
            try {
                isDupDownloadMessaged = false;
                List<VideoInfos> videoinfosList = DownloadVideoButton.Tag as List<VideoInfos>;
                if (videoinfosList.Count == 1) {
                    DownloadAdd(videoinfosList[0], "VIDEO");
                } else {
                    ChangeDownloadButtonImage("disable", "VIDEO");
                    mainWindow.VideoPage.NavigateSubPage("directdownload");
                    ((DirectDownload)mainWindow.VideoPage.DirectDownloadPage).AddVideoAsync(videoinfosList);
                }
            } catch (Exception er) {
                ErrorLogs.Write(er, "DogaRec.UI.Pages.Video.VideoSearchChromium.DownloadVideoButton_Click");
            }
        }

        /// <summary>
        /// Same flow as the video button, but items are queued as MUSIC and only the music button
        /// changes state.
        /// </summary>
        private void DownloadMusicButton_Click(object sender, RoutedEventArgs e) {
            try {
                isDupDownloadMessaged = false;
                List<VideoInfos> videoinfosList = DownloadMusicButton.Tag as List<VideoInfos>;
                if (videoinfosList.Count == 1) {
                    DownloadAdd(videoinfosList[0], "MUSIC");
                } else {
                    ChangeDownloadButtonImage("disable", "MUSIC");
                    mainWindow.VideoPage.NavigateSubPage("directdownload");
                    ((DirectDownload)mainWindow.VideoPage.DirectDownloadPage).AddVideoAsync(videoinfosList);
                }
            } catch (Exception er) {
                ErrorLogs.Write(er, "DogaRec.UI.Pages.Video.VideoSearchChromium.DownloadMusicButton_Click");
            }
        }


        /// <summary>
        /// Navigate gets the text exactly as typed; text it rejects makes it throw, and the
        /// exception is only logged.
        /// </summary>
        private void GoButton_Click(object sender, RoutedEventArgs e) {
            try {
                WebView_VideoSearch.CoreWebView2.Navigate(UrlTextBox.Text);
            } catch (Exception er) {
                ErrorLogs.Write(er, "DogaRec.UI.Pages.Video.VideoSearchChromium.GoButton_Click");
            }
        }

        /// <summary>
        /// Enter navigates like Go, then checks at once if the box differs from the source.
        /// Navigate only starts the navigation, so Source at this point can still be the previous
        /// page.
        /// </summary>
        private void UrlTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Return) {
                try {
                    WebView_VideoSearch.CoreWebView2.Navigate(UrlTextBox.Text);
                    this.Dispatcher.Invoke((Action)(() => {
                        if (UrlTextBox.Text != WebView_VideoSearch.CoreWebView2.Source) {
                            CheckNewAddress();
                        }
                    }));
                } catch (Exception er) {
                    ErrorLogs.Write(er, "DogaRec.UI.Pages.Video.VideoSearchChromium.UrlTextBox_KeyDown");
                }
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e) {
            try {
                if (WebView_VideoSearch.CoreWebView2.CanGoBack) {
                    WebView_VideoSearch.CoreWebView2.GoBack();
                }
            } catch (Exception er) {
                ErrorLogs.Write(er, "DogaRec.UI.Pages.Video.VideoSearchChromium.BackButton_Click");
            }
        }

        private void ForwardButton_Click(object sender, RoutedEventArgs e) {
            try {
                if (WebView_VideoSearch.CoreWebView2.CanGoForward) {
                    WebView_VideoSearch.CoreWebView2.GoForward();
                }
            } catch (Exception er) {
                ErrorLogs.Write(er, "DogaRec.UI.Pages.Video.VideoSearchChromium.ForwardButton_Click");
            }
        }

        /// <summary>
        /// After a reload neither the source nor the text box changes, so SourceChanged would skip
        /// the check; CheckNewAddress is called directly to re-detect the page.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e) {
            try {
                WebView_VideoSearch.CoreWebView2.Reload();
                CheckNewAddress();
            } catch (Exception er) {
                ErrorLogs.Write(er, "DogaRec.UI.Pages.Video.VideoSearchChromium.RefreshButton_Click");
            }
        }

        /// <summary>
        /// Going home leads CheckNewAddress to the home case, which leaves both buttons disabled.
        /// </summary>
        private void HomeButton_Click(object sender, RoutedEventArgs e) {
            try {
                WebView_VideoSearch.CoreWebView2.Navigate(urlHome);
            } catch (Exception er) {
                ErrorLogs.Write(er, "DogaRec.UI.Pages.Video.VideoSearchChromium.HomeButton_Click");
            }
        }

        /// <summary>
        /// Invoke runs CheckRequestUrl on the UI thread, which it needs to update the buttons, and
        /// returns only after it finishes.
        /// </summary>
        private void WebView_VideoSearch_RequestUrlChanged(object sender, string url) {
            this.Dispatcher.Invoke((Action)(() => {
                CheckRequestUrl(url);
            }));
        }

        private void BrowserNotificationCloseButton_Click(object sender, RoutedEventArgs e) {
            BrowserNotificationPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs each time the page is loaded into view: the in-progress list is emptied again, and
        /// a page view with the type name and the main window's physical address is sent.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            checkingAddressList.Clear();

            WebAnalytics.Send(this.GetType().Name, mainWindow.physicalAddress);
        }
        #endregion
    }
}
