using System.Windows.Controls;

namespace DogaRec.UI.Pages.Settings
{
    /// <summary>
    /// 設定のページ
    /// </summary>
    public partial class Index : Page
    {
        public ColorSettings ColorSettingsPage;

        public Index()
        {
            InitializeComponent();
            ColorSettingsPage = new ColorSettings();
            NavigateSubPage(SettingPageName.ThemeColorSettings);
        }

        /// <summary>
        /// Takes the SettingPageName names. The colour settings are the only settings page, so
        /// every name opens it.
        /// </summary>
        public void NavigateSubPage(string page)
        {
            SettingsContentFrame.Navigate(ColorSettingsPage);
        }
    }
}
