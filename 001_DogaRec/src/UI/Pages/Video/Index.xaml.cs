/*
 * Shows one of five sub-pages in a single frame. Each page is created once in the constructor and
 * reused on every switch, so a page keeps its state when the user leaves it and comes back.
 * Buttons pass their Tag to NavigateSubPage, and any name the switch does not match opens the
 * browser page.
 */
using System.Windows;
using System.Windows.Controls;

namespace DogaRec.UI.Pages.Video
{
    /// <summary>
    /// 動画のページ: ブラウザ、URL指定ダウンロード、ダウンロード中、動画・音楽ライブラリを切り替えて表示する
    /// </summary>
    public partial class Index : Page
    {
        public Page BrowserPage;
        public Page DirectDownloadPage;
        public Page DownloadingPage;
        public Library.Video VideoLibraryPage;
        public Library.Music MusicLibraryPage;

        public Index()
        {
            InitializeComponent();
            DownloadingPage = new Downloading();
            DirectDownloadPage = new DirectDownload();
            BrowserPage = new VideoSearchChromium();
            VideoLibraryPage = new Library.Video();
            MusicLibraryPage = new Library.Music();
            NavigateSubPage("browser");
        }

        /// <summary>
        /// "browser", "directdownload", "downloading", "libraryvideo" or "librarymusic".
        /// </summary>
        public void NavigateSubPage(string page)
        {
            // A null name also reaches the default branch, so an unknown or missing name shows the
            // browser page.
            switch (page)
            {
                case "directdownload":
                    VideoContentFrame.Navigate(DirectDownloadPage);
                    break;
                case "downloading":
                    VideoContentFrame.Navigate(DownloadingPage);
                    break;
                case Library.LibraryPageName.Video:
                    VideoContentFrame.Navigate(VideoLibraryPage);
                    break;
                case Library.LibraryPageName.Music:
                    VideoContentFrame.Navigate(MusicLibraryPage);
                    break;
                default:
                    VideoContentFrame.Navigate(BrowserPage);
                    break;
            }
        }

        private void SubPageButton_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must hold a string. Any other type makes this cast throw, while a null Tag
            // falls through to the browser page.
            NavigateSubPage((string)((Button)sender).Tag);
        }
    }
}
