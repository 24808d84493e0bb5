/*
 * Hosts the library sub pages, which are made once in the constructor and reused, and switches its
 * frame between them by name. It also pushes category changes to its own lists and to the library
 * lists on the video page.
 */
using System.Windows.Controls;

namespace DogaRec.UI.Pages.Library
{
    /// <summary>
    /// ライブラリのページ: 動画・音楽ライブラリとカテゴリ編集を切り替えて表示する
    /// </summary>
    public partial class Index : Page
    {
        public Video VideoPage;
        public Music MusicPage;
        public CategoryEdit CategoryEditPage;
        /// <summary>
        /// Private, so it is reached only through NavigateSubPage with the playing name.
        /// </summary>
        private Pages.Video.Playing PlayingPage;

        public Index()
        {
            InitializeComponent();
            VideoPage = new Video();
            MusicPage = new Music();
            CategoryEditPage = new CategoryEdit();
            PlayingPage = new Pages.Video.Playing();
            NavigateSubPage(LibraryPageName.Video);
        }

        /// <summary>
        /// Takes the LibraryPageName names and the media types "VIDEO" and "MUSIC" of the
        /// notifications. There is no radio library: radio opens the music library.
        /// </summary>
        public void NavigateSubPage(string page)
        {
            // Unknown names, including null, fall to the default and open the video library. Both
            // radio names open the music library.
            switch (page)
            {
                case LibraryPageName.Music:
                case LibraryPageName.Radio:
                case "MUSIC":
                case "RADIO":
                    LibraryContentFrame.Navigate(MusicPage);
                    break;
                case LibraryPageName.CategoryEdit:
                    LibraryContentFrame.Navigate(CategoryEditPage);
                    break;
                case LibraryPageName.Playing:
                    LibraryContentFrame.Navigate(PlayingPage);
                    break;
                default:
                    LibraryContentFrame.Navigate(VideoPage);
                    break;
            }
        }

        // カテゴリ編集から一覧へ戻るためのボタン
        private void SubPageButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The button's Tag must hold a sub page name as a string; otherwise the cast throws.
            NavigateSubPage((string)((Button)sender).Tag);
        }

        /// <summary>
        /// カテゴリが変わった時: このページと動画ページにあるライブラリのカテゴリを更新する
        /// </summary>
        public void ResetCategory()
        {
            // If the main window is not a MainWindow, this is null. The two local pages are still
            // updated, and then the next call throws.
            var mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            VideoPage.ResetCategory();
            MusicPage.ResetCategory();
            mainWindow.VideoPage.VideoLibraryPage.ResetCategory();
            mainWindow.VideoPage.MusicLibraryPage.ResetCategory();
        }
    }
}
