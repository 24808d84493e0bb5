/*
 * The code-behind only loads the layout defined in XAML and adds no behaviour of its own.
 */
using System.Windows;

namespace DogaRec.UI.Pages.Others
{
    /// <summary>
    /// ProgressDialog.xaml の相互作用ロジック (変換・インポートの経過表示)
    /// </summary>
    public partial class ProgressDialog : Window
    {
        public ProgressDialog()
        {
            InitializeComponent();
        }
    }
}
