/*
 * Drives the main window: an embedded web view for browsing pages, a URL search that fills a
 * result table, a save-folder picker, and version panels for the app and the YouTubeDL helper. A
 * 100 ms timer polls the web view from a thread-pool thread. When the page URL changes, it calls
 * CheckUrlChange, which asks the shared ytdCanDownload instance to check that URL. The answer
 * comes back through the CanDownloadComplated event and turns the download buttons on or off. The
 * download buttons fill videoInfos and perform the downloadWindow segue, whose PrepareForSegue
 * hands that object and the save_path setting from user defaults to the download window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using Foundation;
using DogaRec.Class;
using CoreGraphics;
using WebKit;
using System.Timers;
using SystemConfiguration;

namespace DogaRec
{
    [Register("ViewController")]
    public partial class ViewController : AppKit.NSViewController, IWKNavigationDelegate
    {
        //--根幹プロパティ---//
        private string UrlHome = "http://portal.example/mac.php";
        /// <summary>
        /// Holds the save_path setting, which IniSettings, SavePathClicked and PrepareForSegue each
        /// read, with the Desktop as the fallback.
        /// </summary>
        NSUserDefaults settings = NSUserDefaults.StandardUserDefaults;
        /// <summary>
        /// Replaced with a new object on every browser download click, so the download window
        /// always receives the most recent choice.
        /// </summary>
        public VideoInfos videoInfos;

        //--動画検索--//
        YouTubeDL ytdCanDownload = new YouTubeDL();

        //--動画ブラウザ--//
        private System.Timers.Timer videoBrowserStatusChackTimer;
        /// <summary>
        /// Last URL the polling timer saw; a change is detected by comparing the current URL with
        /// this value, which starts as null.
        /// </summary>
        string videoBrowserUrl;
        /// <summary>
        /// Last loading state the timer saw, so the progress bar is shown or hidden only when the
        /// state flips.
        /// </summary>
        bool isVideBrowserLoading = false;
        /// <summary>
        /// URL of the page last passed to the download check in CheckUrlChange; both browser
        /// download buttons use it as the download target. Starts empty.
        /// </summary>
        public string videoUri = "";

        public ViewController (IntPtr handle) : base (handle){}

        public override void ViewDidLoad() 
        {
            base.ViewDidLoad();
            // Setup waits for ViewDidLoad because by then the storyboard outlets such as
            // VideoBrowser and SavePath are connected.
            Ini();
		}

        /// <summary>
        /// Declared async void, so ViewDidLoad returns before the cache removal finishes, and no
        /// caller can catch an exception from it.
        /// </summary>
        private async void Ini()
        {
            // The browser is set up first because this creates the polling timer that
            // ViewDidAppear restarts, and it starts loading the home page.
            IniVideoBrowser();
            IniSettings();
            WebBrowserAddressBar.Delegate = new WebBrowserAdressBarDelegate(this);
            ytdCanDownload.CanDownloadComplated += Ytd_CanDownloadComplated;
            // Clears the helper's cache once at startup; ViewDidDisappear does the same when the
            // view goes away.
            await ytdCanDownload.RemoveCacheAsync();
        }

        public override NSObject RepresentedObject
        {
			get {return base.RepresentedObject;}
			set { base.RepresentedObject = value; }
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Starts the polling timer again after ViewDidDisappear stopped it.
            videoBrowserStatusChackTimer.Start();
        }

        /// <summary>
        /// The timer is stopped before anything else so it stops queuing view work while the view
        /// is leaving; the cache is cleared after that.
        /// </summary>
        public override async void ViewDidDisappear()
        {
            videoBrowserStatusChackTimer.Stop();
            await ytdCanDownload.RemoveCacheAsync();
            base.ViewDidDisappear();
        }

        #region 動画サーチボタンをクリックした時の処理

        /// <summary>
        /// 動画サーチボタンをクリックした時の処理
        /// </summary>
        /// <param name="id">Id.</param>
        /// <param name="pwd">Password.</param>
        async void GetVideo(string id = "",string pwd = "")
        {
            // Hides the result list and shows a spinner while the lookup runs. Both the
            // invalid-URL return and the normal end undo these changes.
            ListVideoSearch.Hidden = true;
            VideoUrlSearchLoading.Hidden = false;
            VideoUrlSearchLoading.StartAnimation(this);

            // A fresh instance is made for each search, separate from ytdCanDownload, which the
            // browser's download checks use.
            YouTubeDL ytd = new YouTubeDL();

            Uri uri;
            try
            {
                // The Uri constructor throws on empty, relative or malformed text. For example,
                // "abc" has no scheme, so it lands in the catch and shows the warning sheet.
                uri = new Uri(TextBoxVideoUrl.StringValue);
            }
            catch
            {
                using (NSAlert o = new NSAlert())
                {
                    o.AlertStyle = NSAlertStyle.Warning;
                    o.MessageText = "エラー";
                    o.InformativeText = "URLが正しくありません。";
                    o.RunSheetModal(null);
                }
                VideoUrlSearchLoading.Hidden = true;
                VideoUrlSearchLoading.StopAnimation(this);
                ListVideoSearch.Hidden = false;
                return;
            }

            var info = new List<VideoInfos>();


            // Contains matches anywhere in the host, so subdomains match too. All four branches
            // make the same call with the same arguments, so every valid URL is looked up the same
            // way.
            if(uri.Host.Contains(".youtube."))
            {
                info = await ytd.GetVideoInfosTaskAsync(uri.AbsoluteUri,id,pwd);
            }
            else if (uri.Host.Contains(".nicovideo.jp"))
            {
                info = await ytd.GetVideoInfosTaskAsync(uri.AbsoluteUri, id, pwd);
            }
            else if (uri.Host.Contains("gyao.yahoo.co.jp"))
            {
                info = await ytd.GetVideoInfosTaskAsync(uri.AbsoluteUri, id, pwd);
            }
            else
            {
                info = await ytd.GetVideoInfosTaskAsync(uri.AbsoluteUri, id, pwd);
            }

            // An empty result still goes on to RefreshVideoList after the warning, so the table is
            // replaced by an empty list.
            if(info.Count==0)
            {
                using (NSAlert o = new NSAlert())
                {
                    o.AlertStyle = NSAlertStyle.Warning;
                    o.MessageText = "エラー";
                    o.InformativeText = "動画が見つかりませんでした。"
                                        + " 動画のURLが正しいかご確認ください。" + Environment.NewLine
                                        + "もしくは設定にて動画配信サービスのアカウント情報が正しく設定されているかご確認ください。";

                    o.RunSheetModal(null);
                }
            }
        
            RefreshVideoList(info);

            VideoUrlSearchLoading.Hidden = true;
            VideoUrlSearchLoading.StopAnimation(this);
            ListVideoSearch.Hidden = false;
		}


        /// <summary>
        /// 動画リスト表示欄を更新
        /// </summary>
        /// <param name="videoinfosList">Videoinfos list.</param>
        public void RefreshVideoList(List<VideoInfos> videoinfosList)
        {
            // Builds a new data source on each call instead of editing the old one, so the
            // previous results are dropped completely.
            VideoListTableDataSource list = new VideoListTableDataSource();
            foreach (VideoInfos info in videoinfosList)
            {
                list.Videos.Add(info);
            }

            ListVideoSearchResult.DataSource = list;
            // The delegate gets the same list instance as the data source, plus this controller.
            ListVideoSearchResult.Delegate = new VideoListTableDelegate(list, this);
        }

        #endregion


        #region 動画ブラウザ関連の処理

        /// <summary>
		/// 動画ブラウザの初期設定
		/// </summary>
        private void IniVideoBrowser()
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the main thread.
            // That is why the handler wraps every view access in InvokeOnMainThread.
            videoBrowserStatusChackTimer = new System.Timers.Timer();
            videoBrowserStatusChackTimer.Enabled = true;
            // AutoReset makes the timer fire repeatedly instead of only once.
            videoBrowserStatusChackTimer.AutoReset = true;
            // Interval is in milliseconds, so 100 means about ten checks a second.
            videoBrowserStatusChackTimer.Interval = 100;
            videoBrowserStatusChackTimer.Elapsed += VideoBrowserStatusChackTimer_Elapsed;
            videoBrowserStatusChackTimer.Start();

            // Makes this controller receive the WebKit navigation callbacks exported further down.
            VideoBrowser.NavigationDelegate = this;
            // Every request from the web view carries this user agent instead of the default one.
            VideoBrowser.CustomUserAgent = "AppleWebKit/605.1.15 (KHTML, like Gecko) Version/13.1 Safari/605.1.15";

            // Loads the home page through the button handler, which never reads its sender.
            BtnVideoBrowserHome(new NSObject());
        }

        /// <summary>
       /// 動画ブラウザの状態チェックTimer
       /// </summary>
       /// <param name="sender">Sender.</param>
       /// <param name="e">Event.</param>
        private void VideoBrowserStatusChackTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The web view is read on the main thread. Its Url is null until a page has loaded.
            string url = null;
            bool isLoading = false;
            // InvokeOnMainThread blocks until the block has run, so url and isLoading already hold
            // the main-thread values when the checks below read them.
            this.InvokeOnMainThread(() =>
            {
                url = VideoBrowser.Url?.AbsoluteString;
                isLoading = VideoBrowser.IsLoading;
            });

            //URLが変わったかどうかをチェック
            if (videoBrowserUrl != url)
            {
                // The stored URL is updated and CheckUrlChange is called in one block on the main
                // thread, where CheckUrlChange's view work has to run.
                this.InvokeOnMainThread(() =>
                {
                    videoBrowserUrl = VideoBrowser.Url.AbsoluteString;
                    //URL変更時の処理
                    CheckUrlChange();
                });
            }

            //ロード状態が変わったかどうかチェック
            if (isVideBrowserLoading != isLoading)
            {
                // The field is updated on the timer thread before the UI block is queued, so the
                // next tick already compares against the new state.
                isVideBrowserLoading = isLoading;
                //ロード状態変更時の処理
                this.InvokeOnMainThread(() =>
                {
                    // Reads IsLoading again inside the block instead of using the captured value,
                    // so the bar matches the state at the moment the block runs.
                    if (VideoBrowser.IsLoading)
                    {
                        VideoBrowserProgress.Hidden = false;
                    }
                    else
                    {
                        VideoBrowserProgress.Hidden = true;
                    }
                });
            }

            // While a page loads, every tick copies EstimatedProgress into the bar. WebKit reports
            // it as a fraction from 0.0 to 1.0, so 0.45 means just under half loaded.
            if (isLoading)
            {
                this.InvokeOnMainThread(() =>
                {
                    VideoBrowserProgress.DoubleValue = VideoBrowser.EstimatedProgress;
                });
            }

        }


        /// <summary>
        /// Urlにアクセスしてブラウザを開く
        /// </summary>
        /// <param name="uri">Uri.</param>
        public void LoadVideoBrowser(Uri uri)
        {
            // The address bar is set only after the request has been handed to the web view. Any
            // exception is swallowed without a message.
            try
            {
                NSUrlRequest request = new NSUrlRequest(uri);
                VideoBrowser.LoadRequest(request);
                WebBrowserAddressBar.StringValue = uri.AbsoluteUri;
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// ブラウザのアドレスバーに入力されたURLにアクセスする
        /// </summary>
        public void LoadVideoBrowserAddressBar()
        {
            try
            {
                // Empty text does nothing. Text the Uri constructor cannot parse, such as text
                // without a scheme, throws into the catch, so nothing loads.
                if (!string.IsNullOrEmpty(WebBrowserAddressBar.StringValue))
                {
                    LoadVideoBrowser(new Uri(WebBrowserAddressBar.StringValue));
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion


        #region 画面ダウンロード関連

        /// <summary>
       /// セグエ発動時の処理
       /// </summary>
       /// <param name="segue">Segue.</param>
       /// <param name="sender">Sender.</param>
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            // The path is read at segue time, so a folder chosen just before the download click is
            // the one used.
            string savePath = settings.StringForKey("save_path");

            // Only the downloadWindow segue is handled. Its destination is cast to DownloadWindow,
            // and the cast throws InvalidCastException if the segue leads to another controller
            // type.
            if (segue.Identifier == "downloadWindow")
            {
                DownloadWindow dw = (DownloadWindow)segue.DestinationController;
                dw.videoInfos = videoInfos;
                dw.savePath = savePath;
            }
        }
        #endregion


        #region 保存先ボタンをクリックした際の処理

        /// <summary>
		/// 保存先ボタンをクリックした際の処理
		/// </summary>
        /// <param name="sender">Sender.</param>
        partial void SavePathClicked(NSObject sender)
        {
            // When no path is saved yet, the Desktop is stored so the panel has a folder to open
            // in.
            string savePath = settings.StringForKey("save_path");

            if (string.IsNullOrEmpty(savePath))
            {
                savePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                settings.SetString(savePath, "save_path");
            }

            var openPanel = NSOpenPanel.OpenPanel;
            // ファイルを開くかどうか
            openPanel.CanChooseFiles = false;
            // フォルダを開くかどうか
            openPanel.CanChooseDirectories = true;
            // 新しいフォルダを作成できるかどうか
            openPanel.CanCreateDirectories = true;
            // メッセージ
            openPanel.Message = "保存先選択";
            openPanel.DirectoryUrl = NSUrl.FromFilename(savePath);

            // RunModal returns 1 (NSModalResponseOK) when the user confirms; Cancel returns 0,
            // which leaves the setting unchanged.
            if (openPanel.RunModal() == 1)
            {
                // Only the first selected URL is read.
                var selectedUrl = openPanel.Urls[0];
                if (selectedUrl != null)
                {
                    var selectedPath = selectedUrl.Path;
                    try
                    {
                        var selectedFolderUrl = NSUrl.FromFilename(selectedPath);
                        // The path is stored only after the NSUrl is built, so a path that
                        // NSUrl rejects is never saved.
                        settings.SetString(selectedPath, "save_path");
                        // The path control is updated on the main thread with the URL built above.
                        InvokeOnMainThread(new Action(() => (SavePath).Url = selectedFolderUrl));
                    }
                    catch
                    {
                        using (NSAlert o = new NSAlert())
                        {
                            o.AlertStyle = NSAlertStyle.Warning;
                            o.MessageText = "エラー";
                            o.InformativeText = "保存先に問題が見つかりました。もしフォルダ名に日本語が含まれる場合には日本語が含まれない保存先を選択してください。";
                            o.RunSheetModal(null);
                        }
                    }
                }
            }
        }

        #endregion

        #region 動画をダウンロードボタンをクリックした時の処理

        /// <summary>
       /// 動画ブラウザで動画をダウンロードボタンをクリックした時の処理
       /// </summary>
       /// <param name="sender">Sender.</param>
        partial void VideoBrowserDownloadVideo(NSObject sender)
        {
            // Builds the download request from the page title and the URL last checked by
            // CheckUrlChange, marked as video, before the segue passes it on in PrepareForSegue.
            videoInfos = new VideoInfos();
            videoInfos.Title = VideoBrowser.Title;
            videoInfos.VideoUrl = videoUri;
            videoInfos.MediaType = "video";
            PerformSegue("downloadWindow", this);
        }

        /// <summary>
        /// 動画ブラウザで音楽をダウンロードボタンをクリックした時の処理
        /// </summary>
        /// <param name="sender">Sender.</param>
        partial void VideoBrowserDownloadMusic(NSObject sender)
        {
            // Same as the video button except that MediaType is music; the download window gets
            // the type through videoInfos.
            videoInfos = new VideoInfos();
            videoInfos.Title = VideoBrowser.Title;
            videoInfos.VideoUrl = videoUri;
            videoInfos.MediaType = "music";
            PerformSegue("downloadWindow", this);
        }
        #endregion


        #region 動画ブラウザ　各種ボタンをクリックした時の処理

        /// <summary>
        /// 動画ブラウザ　ホームボタンをクリックした時の処理
        /// </summary>
        /// <param name="sender">Sender.</param>
        partial void BtnVideoBrowserHome(NSObject sender)
        {
            // Goes through LoadVideoBrowser, so the address bar also shows the home URL.
            LoadVideoBrowser(new Uri(UrlHome));
        }

        #endregion

        #region 動画サーチボタンをクリックした時の処理

        /// <summary>
        /// 動画サーチボタンをクリックした時の処理
        /// </summary>
        /// <param name="sender">Sender.</param>
        partial void VideoUrlSearch(NSObject sender)
        {
            var id = "";
            var pwd = "";

            // The lookup is always called with an empty id and pwd.
            GetVideo(id,pwd);
        }

        #endregion


        #region URL変更時の処理

        /// <summary>
		/// URL変更時の処理
		/// </summary>
        public async void CheckUrlChange()
        {
            // Everything below runs inside a catch-all, so any exception ends the method without a
            // message.
            try
            {
                //まずは処理を中止する
                ytdCanDownload.StopProcess();

                //アドレスバーにURLを表示
                WebBrowserAddressBar.StringValue = VideoBrowser.Url.AbsoluteUrl.ToString();

                //前に戻れるかどうか
                if (VideoBrowser.CanGoBack)
                {
                    VideoBrowserGoBack.Enabled = true;
                }
                else
                {
                    VideoBrowserGoBack.Enabled = false;
                }

                //次に進めるかどうか
                if (VideoBrowser.CanGoForward)
                {
                    VideoBrowserCanForward.Enabled = true;
                }
                else
                {
                    VideoBrowserCanForward.Enabled = false;
                }

                //ダウンロードボタン等の表示を切り替え
                BtnVideoBrowserDownloadVideo.Enabled = false;
                // Both download buttons are disabled and hidden, with spinners in their place,
                // until Ytd_CanDownloadComplated reports the result of the new check.
                BtnVideoBrowserDownloadMusic.Enabled = false;
                BtnVideoBrowserDownloadVideo.Hidden = true;
                BtnVideoBrowserDownloadMusic.Hidden = true;
                VideoBrowserCanDownLoadVideo.Hidden = false;
                VideoBrowserCanDownloadMusic.Hidden = false;
                VideoBrowserCanDownLoadVideo.StartAnimation(new NSObject());
                VideoBrowserCanDownloadMusic.StartAnimation(new NSObject());

                // videoUri tracks the URL passed to the latest check, and both download handlers
                // read it.
                videoUri = VideoBrowser.Url.AbsoluteUrl.ToString();
                // No result is read from this call. The buttons are updated by
                // Ytd_CanDownloadComplated, which Ini attached to CanDownloadComplated.
                await ytdCanDownload.CanDownloadAsync(videoUri, "", "");
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// ダウンロード可能かどうかのチェック完了時の処理
        /// </summary>
        /// <param name="result">If set to <c>true</c> result.</param>
        private void Ytd_CanDownloadComplated(bool result)
        {
            // Runs the button updates on the main thread, whichever thread raised the event.
            this.InvokeOnMainThread(() =>
            {
                // true enables both buttons and false leaves both disabled. Either way the buttons
                // reappear and the spinners stop, undoing what CheckUrlChange set up.
                if (result)
                {
                    BtnVideoBrowserDownloadVideo.Enabled = true;
                    BtnVideoBrowserDownloadMusic.Enabled = true;
                }
                else
                {
                    BtnVideoBrowserDownloadVideo.Enabled = false;
                    BtnVideoBrowserDownloadMusic.Enabled = false;
                }

                BtnVideoBrowserDownloadVideo.Hidden = false;
                BtnVideoBrowserDownloadMusic.Hidden = false;
                VideoBrowserCanDownLoadVideo.StopAnimation(new NSObject());
                VideoBrowserCanDownloadMusic.StopAnimation(new NSObject());
                VideoBrowserCanDownLoadVideo.Hidden = true;
                VideoBrowserCanDownloadMusic.Hidden = true;

            });
        }
        #endregion


        #region ロード状況の変化時の処理

        /// <summary>
		/// ロード状態の変化時の処理
		/// </summary>
        /// <param name="webView">Web view.</param>
        /// <param name="navigation">Navigation.</param>
        [Export("webView:didStartProvisionalNavigation:")]
        public virtual void DidStartProvisionalNavigation(WKWebView webView, WKNavigation navigation)
        {
        }

        /// <summary>
		/// ロード状態の変化時の処理
		/// </summary>
        /// <param name="webView">Web view.</param>
        /// <param name="navigation">Navigation.</param>
        [Export("webView:didCommitNavigation:")]
        public virtual void DidCommitNavigation(WKWebView webView, WKNavigation navigation)
        {
            //前に戻れるかどうか
            if (VideoBrowser.CanGoBack)
            {
                // Repeats the back and forward enabling from CheckUrlChange; WebKit calls this
                // delegate method on the main thread when a navigation commits.
                VideoBrowserGoBack.Enabled = true;
            }
            else
            {
                VideoBrowserGoBack.Enabled = false;
            }

            //次に進めるかどうか
            if (VideoBrowser.CanGoForward)
            {
                VideoBrowserCanForward.Enabled = true;
            }
            else
            {
                VideoBrowserCanForward.Enabled = false;
            }

        }

        /// <summary>
        /// ロード状態の変化時の処理
        /// </summary>
        /// <param name="webView">Web view.</param>
        /// <param name="navigation">Navigation.</param>
        [Export("webView:didFinishNavigation:")]
        public virtual void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            //前に戻れるかどうか
            if (VideoBrowser.CanGoBack)
            {
                // Runs again when the load finishes, so the buttons match the history once the
                // page is complete.
                VideoBrowserGoBack.Enabled = true;
            }
            else
            {
                VideoBrowserGoBack.Enabled = false;
            }

            //次に進めるかどうか
            if (VideoBrowser.CanGoForward)
            {
                VideoBrowserCanForward.Enabled = true;
            }
            else
            {
                VideoBrowserCanForward.Enabled = false;
            }
        }


        #endregion


        #region プログレスバーのObserver

        /// <summary>
		/// プログレスバーのObserver
		/// </summary>
        /// <param name="nsObservedChange">Ns observed change.</param>
        public void ProgressObserver(NSObservedChange nsObservedChange)
        {
            // Copies the web view's progress fraction into the bar; it touches views, so it has to
            // run on the main thread.
            VideoBrowserProgress.DoubleValue = VideoBrowser.EstimatedProgress;
        }

        #endregion


        #region URLのObserver

        /// <summary>
		/// URLのObserver
		/// </summary>
        /// <param name="nsObservedChange">Ns observed change.</param>
        public void UrlChanged(NSObservedChange nsObservedChange)
        {
            // Passes the change to CheckUrlChange, the same method the polling timer calls when it
            // sees a new URL.
            CheckUrlChange();
        }

        #endregion


        #region アバウトのバージョンを最新版に更新ボタンを押した時の処理

        /// <summary>
		/// アバウトのバージョンを最新版に更新ボタンを押した時の処理
		/// </summary>
		/// <param name="sender">Sender.</param>
		partial void UpdateButtonClicked(NSObject sender)
		{
			// Only opens the page in the default browser; nothing is downloaded or installed here.
			NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://app.example/"));
		}

		#endregion


		#region 設定画面の初期化

		/// <summary>
		/// アバウトと設定画面を初期化
		/// </summary>
		private async void IniSettings()
		{
			#region 保存先の初期化

			// Same Desktop fallback as SavePathClicked, so the path control shows a folder on
			// first launch.
			string savePath = settings.StringForKey("save_path");
			if (string.IsNullOrEmpty(savePath))
			{
				savePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				settings.SetString(savePath, "save_path");
			}

			SavePath.Url = NSUrl.FromFilename(savePath);

			#endregion


			#region アプリバージョンを取得

			// The running version is shown at once. The label updates after each await resume on
			// the main thread through its synchronization context.
			Common.Update update = new Common.Update();
			VersionText.StringValue = update.GetVersion();
			bool newReleaseOk = await update.CheckNewVersion();

			// When a newer release exists, its version is fetched in a second call and shown in
			// red with the update button visible; otherwise the button is hidden.
			if (newReleaseOk)
			{
				var newVersion = await update.GetNewVersion();
				VersionMessage.StringValue = "最新のバージョン [ " + newVersion + " ] が公開されています。" + Environment.NewLine + "アップデートを行ってください。";
				VersionMessage.TextColor = NSColor.Red;
				UpDateButton.Hidden = false;
			}
			else
			{
				VersionMessage.StringValue = "ご利用のバージョンは最新です";
				VersionMessage.TextColor = NSColor.Black;
				UpDateButton.Hidden = true;
			}

			#endregion

			#region YouTube-DLのバージョンを取得

			// Not awaited: SetYouTubeDLVersion is async void and fills its label when its own
			// await completes.
			SetYouTubeDLVersion();

			#endregion
		}

		/// <summary>
		///  YouTube-DLのバージョンを表示
		/// </summary>
		private async void SetYouTubeDLVersion()
		{
			try
			{
				// Dashes show while the version is fetched. If the fetch throws, they stay,
				// because the exception is swallowed.
				YouTubeDLVersionText.StringValue = "----------";
				YouTubeDL youtubeDl = new YouTubeDL();
				var ver = await youtubeDl.GetVersionAsync();
				YouTubeDLVersionText.StringValue = ver;
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		///  YouTube-DLをアップデートする
		/// </summary>
		private async void UpdateYouTubeDL()
		{
			try
			{
				YouTubeDLVersionText.StringValue = "----------";
				YouTubeDLUpDateButton.Hidden = true;
				YouTubeDLUpdating.Hidden = false;
				YouTubeDLUpdating.StartAnimation(this);

				YouTubeDL youtubeDl = new YouTubeDL();
				// The version label is refreshed whether or not the update reported success. The
				// spinner and button are restored before the alert appears.
				bool res = await youtubeDl.UpdateWithAdminAsync();
				YouTubeDLVersionText.StringValue = await youtubeDl.GetVersionAsync();

				YouTubeDLUpdating.StopAnimation(this);
				YouTubeDLUpdating.Hidden = true;
				YouTubeDLUpDateButton.Hidden = false;

				// When res is true, an informational alert appears; when it is false, a warning
				// says that no update was made.
				if (res)
				{
					using (NSAlert o = new NSAlert())
					{
						o.AlertStyle = NSAlertStyle.Informational;
						o.InformativeText = "youtube-dlのアップデートが完了しました";
						o.MessageText = "YouTube-DLアップデート";
						o.RunSheetModal(null);
					}
				}
				else
				{
					using (NSAlert o = new NSAlert())
					{
						o.AlertStyle = NSAlertStyle.Warning;
						o.InformativeText = "youtube-dlのアップデートは行われませんでした";
						o.MessageText = "YouTube-DLアップデート";
						o.RunSheetModal(null);
					}

				}
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// YouTubeDLのアップデートボタンを押されたときの処理
		/// </summary>
		/// <param name="sender">Sender.</param>
		partial void YouTubeDLUpDateButtonClicked(NSObject sender)
		{
			// UpdateYouTubeDL is async void, so the click handler returns at once while the update
			// runs on.
			UpdateYouTubeDL();
		}

		#endregion
    }
}
