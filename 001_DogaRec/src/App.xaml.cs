/*
 * Starts the application: after the base startup work runs, it creates the main window and shows
 * it.
 */
using System.Windows;

namespace DogaRec
{
    /// <summary>
    /// App.xaml の相互作用ロジック: 起動するとメインウィンドウを開く
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
