/*
 * Handles the top menu shown over the video player. It gives the same page buttons and
 * window-state items as the main menu, but each state change first leaves full screen through
 * mainWindow.fullScreen. A full-screen toggle is added, and a left-button press on the panel drags
 * the window only outside full screen. ChangeMenuItem matches the Normal/Maximize items to the
 * window state, both on StateChanged and right after direct changes. The subscription lasts from
 * Loaded to Unloaded.
 */
using System;
using System.CodeDom.Compiler;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DogaRec.Common;
using DogaRec.DB.Sqlite;

namespace DogaRec.UI.UserControl
{
    /// <summary>
    /// VideoPlayerTopMenu.xaml の相互作用ロジック
    /// </summary>
    public partial class VideoPlayerTopMenu : System.Windows.Controls.UserControl
    {

        MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

        public VideoPlayerTopMenu()
        {
            InitializeComponent();
            // Hooked here so the StateChanged subscription added in UserControl_Loaded is removed
            // when the control leaves the tree.
            Unloaded += UserControl_Unloaded;
        }

        public void ChangeMenuItem()
        {
            // Minimized matches neither branch and leaves both items unchanged.
            if (mainWindow.WindowState == WindowState.Normal)
            {
                MenuItem_WindowNormal.Visibility = Visibility.Hidden;
                MenuItem_WindowMaximize.Visibility = Visibility.Visible;
            }
            if (mainWindow.WindowState == System.Windows.WindowState.Maximized)
            {
                MenuItem_WindowNormal.Visibility = Visibility.Visible;
                MenuItem_WindowMaximize.Visibility = Visibility.Hidden;
            }
        }

        private void Close_CmdExecuted(object sender, RoutedEventArgs e)
        {
            mainWindow.Close();
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            ChangeMenuItem();
        }

        private void MenuItem_WindowMaximized_Click(object sender, RoutedEventArgs e)
        {
            // Full screen is switched off before each window-state change made from this menu.
            mainWindow.fullScreen.OffFullScreen();
            mainWindow.WindowState = WindowState.Maximized;
        }

        private void MenuItem_WindowMinimized_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.fullScreen.OffFullScreen();
            mainWindow.WindowState = WindowState.Minimized;
        }

        private void MenuItem_WindowNormal_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.fullScreen.OffFullScreen();
            mainWindow.WindowState = WindowState.Normal;
            // Called directly because WPF raises StateChanged only when WindowState actually
            // changes, so setting Normal while already Normal would not refresh the items.
            ChangeMenuItem();
        }

        private void MenuItem_WindowFullScreen_Click(object sender, RoutedEventArgs e)
        {
            if (mainWindow.fullScreen.isFullScreen == false)
            {
                mainWindow.fullScreen.OnFullScreen();
                // While in full screen the Normal item is shown, giving a way back out.
                MenuItem_WindowNormal.Visibility = Visibility.Visible;
                MenuItem_WindowMaximize.Visibility = Visibility.Hidden;
            }
            else
            {
                mainWindow.fullScreen.OffFullScreen();
                ChangeMenuItem();
            }
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("radio");
        }
        private void VideoButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("video");
        }

        private void LibraryButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("library");
        }

        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("settings");
        }

        private void VideoPlayerTopMenuPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(mainWindow.fullScreen.isFullScreen == false)
            {
                // DragMove throws InvalidOperationException unless the left button is still down,
                // so other button states return early.
                if (e.ButtonState != MouseButtonState.Pressed)
                {
                    return;
                }

                mainWindow.DragMove();
            }
        }

        /// <summary>
        /// Each load forces the Normal state and then follows later state changes to keep the
        /// buttons in sync, until the control is unloaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (mainWindow != null)
            {
                mainWindow.WindowState = WindowState.Normal;
                mainWindow.StateChanged += MainWindow_StateChanged;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (mainWindow != null)
            {
                // Without this, MainWindow_StateChanged would keep running for an unloaded
                // control, and a later load would add a second handler.
                mainWindow.StateChanged -= MainWindow_StateChanged;
            }
        }
    }
}
