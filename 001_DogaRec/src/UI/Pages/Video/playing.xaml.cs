/*
 * Code-behind for a page that only loads its XAML-defined components in the constructor and adds
 * no behavior of its own.
 */
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using Microsoft.Web.WebView2.Wpf;
using TagLib;
using System.Drawing.Imaging;

namespace DogaRec.UI.Pages.Video
{
    /// <summary>
    /// Playing.xaml の相互作用ロジック
    /// </summary>
    public partial class Playing : Page
    {
        public Playing()
        {
            InitializeComponent();
        }
    }
}
