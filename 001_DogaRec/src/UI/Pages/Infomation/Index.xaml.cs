using System.Windows.Controls;

namespace DogaRec.UI.Pages.Infomation
{
    /// <summary>
    /// お知らせのページ
    /// </summary>
    public partial class Index : Page
    {
        public NotificationList ListPage;

        public Index()
        {
            InitializeComponent();
            ListPage = new NotificationList();
            NavigateSubPage(InfomationPageName.List);
        }

        /// <summary>
        /// Takes the InfomationPageName names. The notification list is the only page, so how-to
        /// and news open it too.
        /// </summary>
        public void NavigateSubPage(string page)
        {
            InfomationContentFrame.Navigate(ListPage);
        }
    }
}
