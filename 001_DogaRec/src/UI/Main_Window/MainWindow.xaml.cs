// MainWindow lives in DogaRec.UI.Main_Window, as downloading.xaml.cs names it; the other screens and
// Common/Toast.cs name plain MainWindow, which this alias gives them.
global using MainWindow = DogaRec.UI.Main_Window.MainWindow;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DogaRec.Common;
using DogaRec.DB.Sqlite;

namespace DogaRec.UI.Main_Window
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// The screens reach each other through this window: the pages below are made once and kept.
    /// </summary>
    public partial class MainWindow : Window
    {
        public Pages.Library.Index LibraryPage;
        public Pages.Video.Index VideoPage;
        public Pages.Infomation.Index InfomationPage;
        public Pages.Settings.Index SettingsPage;

        public FullScreenWindow fullScreen;
        public string physicalAddress;
        /// <summary>
        /// ブラウザ (WebView2) のキャッシュとプロファイルのフォルダ
        /// </summary>
        public string CacheFolderPath;
        /// <summary>
        /// Notifications after this time count as new on the notification button.
        /// </summary>
        public DateTime NotificationLastCheckDateTime;

        private DispatcherTimer notificationTimer;

        public MainWindow()
        {
            CacheFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DogaRec", "Cache");
            physicalAddress = PCInfomation.GetPhysicalAddressString();

            // The pages read the library database as they are made, so it is set up first.
            new InitializeDb().Start();

            InitializeComponent();
            fullScreen = new FullScreenWindow(this);

            LibraryPage = new Pages.Library.Index();
            VideoPage = new Pages.Video.Index();
            InfomationPage = new Pages.Infomation.Index();
            SettingsPage = new Pages.Settings.Index();

            NavigatePage(PageName.Video);

            CheckNotifications();
            notificationTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            notificationTimer.Tick += (s, e) => CheckNotifications();
            notificationTimer.Start();
        }

        /// <summary>
        /// Shows a page in the main frame and, when sub is given, that page's sub page; the name goes
        /// into the history as "page" or "page.sub". Home and radio have no page: home opens the video
        /// page and radio the music library.
        /// </summary>
        public void NavigatePage(string page, string sub = "")
        {
            try
            {
                Page index;
                Action<string> navigateSubPage;
                switch (page)
                {
                    case PageName.Library:
                        index = LibraryPage;
                        navigateSubPage = LibraryPage.NavigateSubPage;
                        break;
                    case PageName.Radio:
                        index = LibraryPage;
                        navigateSubPage = LibraryPage.NavigateSubPage;
                        if (string.IsNullOrEmpty(sub))
                        {
                            sub = Pages.Library.LibraryPageName.Radio;
                        }
                        break;
                    case PageName.Setting:
                        index = SettingsPage;
                        navigateSubPage = SettingsPage.NavigateSubPage;
                        break;
                    case PageName.Infomation:
                        index = InfomationPage;
                        navigateSubPage = InfomationPage.NavigateSubPage;
                        break;
                    default:
                        index = VideoPage;
                        navigateSubPage = VideoPage.NavigateSubPage;
                        break;
                }

                MainContentFrame.Navigate(index);
                if (!string.IsNullOrEmpty(sub))
                {
                    navigateSubPage(sub);
                }

                GlobalMenu.AddPageHistory(string.IsNullOrEmpty(sub) ? page : page + "." + sub);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.Main_Window.MainWindow.NavigatePage");
            }
        }

        /// <summary>
        /// Navigates to a name as the history, the notifications and the toasts keep it: "page" or
        /// "page.sub", for example "library.libraryvideo" or "library.VIDEO".
        /// </summary>
        public void NavigateStartPage(string page)
        {
            string[] names = (page ?? "").Split(new[] { '.' }, 2);
            NavigatePage(names[0], names.Length > 1 ? names[1] : "");
        }

        /// <summary>
        /// お知らせのアクションを実行する (NotificationActionTypes)
        /// </summary>
        public void NotificationAct(string acttype, string actvalue)
        {
            try
            {
                switch (acttype)
                {
                    case NotificationActionTypes.Page:
                        NavigateStartPage(actvalue);
                        break;
                    case NotificationActionTypes.Web:
                        Process.Start(actvalue);
                        break;
                    case NotificationActionTypes.Folder:
                        Process.Start("EXPLORER.EXE", "/select, \"" + actvalue + "\"");
                        break;
                    case NotificationActionTypes.Error:
                        // エラーのお知らせからは障害レポートを送れる
                        new SendErrorLogWindow { Owner = this }.ShowDialog();
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.Main_Window.MainWindow.NotificationAct");
            }
        }

        /// <summary>
        /// Shows on the notification button how many notifications came after the last check.
        /// </summary>
        public void CheckNotifications()
        {
            try
            {
                int count = new Notification().GetCountNewNotification(NotificationLastCheckDateTime);
                GlobalMenu.NotificationButtonCountText.Text = count > 0 ? count.ToString() : "";
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.Main_Window.MainWindow.CheckNotifications");
            }
        }

        public void CloseMainWindow()
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The line player keeps the volume in the settings without saving them.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The window has no frame, so it is moved by dragging the menu. Presses inside the
        /// notification popup (another window) do not move it.
        /// </summary>
        private void GlobalMenu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as Visual;
            if (source != null && PresentationSource.FromVisual(source) == PresentationSource.FromVisual(this)
                && e.ButtonState == MouseButtonState.Pressed && !fullScreen.isFullScreen)
            {
                DragMove();
            }
        }
    }
}
