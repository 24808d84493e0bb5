/*
 * Runs the top menu shared across the app. The page buttons pass a page key to the main window,
 * and the window-state items track and change the window's state. A popup lists notifications and
 * shows an update button when a newer version is found. Back and forward navigation keep two lists
 * of page keys plus the current key. BackPageHistory and ForwardPageHistory pop a key, set a flag
 * and ask the main window to navigate. The next AddPageHistory call reads that flag to decide
 * whether to push the previous page and whether to clear the forward list.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DogaRec.Common;
using DogaRec.DB.Sqlite;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace DogaRec.UI.UserControl
{
    /// <summary>
    /// GlobalMenu.xaml の相互作用ロジック
    /// </summary>
    public partial class GlobalMenu : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Resolved once, when the control is created; the as cast gives null if
        /// Application.Current.MainWindow is not a MainWindow, which UserControl_Loaded checks for.
        /// </summary>
        MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

        public string pageNow;
        /// <summary>
        /// Back list: the last element is the page the back button returns to, and AddPageHistory
        /// keeps it at 30 entries at most.
        /// </summary>
        public List<string> pageHistory = new List<string>();
        /// <summary>
        /// Forward list: BackPageHistory fills it, and any navigation that is neither a back nor a
        /// forward step empties it.
        /// </summary>
        public List<string> pageForwardHistory = new List<string>();
        /// <summary>
        /// These flags are set by BackPageHistory and ForwardPageHistory just before they navigate,
        /// and cleared by the next AddPageHistory call, so that call can tell a history step from
        /// an ordinary page change.
        /// </summary>
        public bool isBackPage = false;
        public bool isForwardPage = false;

        public GlobalMenu()
        {
            InitializeComponent();
        }

        public void OpenNotificationPopup()
        {
            try
            {
                // The list is refreshed first, which moves NotificationLastCheckDateTime to the
                // first row's timestamp before CheckNotifications runs on the main window.
                ResetNotificationListView();

                NotificationPopup.IsOpen = true;

                mainWindow.CheckNotifications();

                CheckNewVersion();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.UserControl.GlobalMenu.");
            }
        }

        public void ResetNotificationListView()
        {
            try
            {
                Notification notification = new Notification();
                DataView dataView = notification.GetAll(6);

                // An empty result leaves both the shown list and the last-check time as they were.
                if (dataView.Count > 0)
                {

                    ObservableCollection<NotificationItem> notificationItems = NotificationItem.SetNotificationItemFromDataView(dataView);

                    NotificationListView.ItemsSource = notificationItems;

                    DateTime timestamp;

                    // If the value does not parse, TryParse leaves timestamp as DateTime.MinValue,
                    // and that value is still stored as the last-check time.
                    DateTime.TryParse(dataView[0]["timestamp"].ToString(), out timestamp);

                    DateTime notificationLastCheckDateTime = mainWindow.NotificationLastCheckDateTime;

                    mainWindow.NotificationLastCheckDateTime = timestamp;
                }

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.UserControl.GlobalMenu.ResetNotificationListView");
            }
        }

        /// <summary>
        /// Callers cannot await this async void method, so all failures of the version check are
        /// caught and logged here, and the button keeps its current visibility.
        /// </summary>
        public async void CheckNewVersion()
        {
            try
            {
                Update up = new Update();
                bool isNewUpper = await up.CheckNewVersion();

                if (isNewUpper == true)
                {
                    UpdateButton.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the button's layout space, unlike Collapsed.
                    UpdateButton.Visibility = Visibility.Hidden;
                }

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.UserControl.GlobalMenu.CheckNewVersion");
            }
        }

        /// <summary>
        /// Enables each arrow only while its list has an entry; BackPageHistory and
        /// ForwardPageHistory do not call this themselves, so the buttons update only when
        /// AddPageHistory runs.
        /// </summary>
        public void ChangePageHistory()
        {
            if (pageHistory.Count == 0)
            {
                PageBackButton.IsEnabled = false;
            }
            else
            {
                PageBackButton.IsEnabled = true;
            }

            if (pageForwardHistory.Count == 0)
            {
                PageForwardButton.IsEnabled = false;
            }
            else
            {
                PageForwardButton.IsEnabled = true;
            }

        }

        /// <summary>
        /// Example: with back [home], pageNow "video" and both flags false,
        /// AddPageHistory("library") gives back [home, video], clears forward and sets pageNow to
        /// "library".
        /// </summary>
        public void AddPageHistory(string page)
        {
            try
            {

                if (isBackPage == false)
                {
                    // Reloading the same page, or the first page while pageNow is still empty,
                    // adds nothing to the back list.
                    if (!string.IsNullOrEmpty(pageNow) && pageNow != page)
                    {
                        pageHistory.Add(pageNow);
                    }

                    // Only one entry is added per call, so removing the oldest keeps the list at
                    // 30 entries at most.
                    if (pageHistory.Count > 30)
                    {
                        pageHistory.RemoveAt(0);
                    }

                    // A fresh navigation invalidates the forward list; a forward step keeps the
                    // rest of the list and only resets its flag.
                    if (isForwardPage == false)
                    {
                        pageForwardHistory.Clear();
                    }
                    else
                    {
                        isForwardPage = false;
                    }
                }
                else
                {
                    // A back step has already moved pageNow onto the forward list and popped its
                    // target, so nothing is pushed here.
                    isBackPage = false;
                }

                pageNow = page;

                ChangePageHistory();

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.UserControl.GlobalMenu.AddPageHistory");
            }
        }

        /// <summary>
        /// Example: with back [home, video] and pageNow "library", forward gets "library", back
        /// becomes [home] and "video" is opened. The flagged AddPageHistory call that follows then
        /// only sets pageNow.
        /// </summary>
        public void BackPageHistory()
        {
            try
            {
                if (pageHistory.Count > 0)
                {
                    isBackPage = true;

                    if (!string.IsNullOrEmpty(pageNow))
                    {
                        pageForwardHistory.Add(pageNow);
                    }

                    string page = pageHistory.Last();

                    pageHistory.RemoveAt(pageHistory.Count - 1);

                    mainWindow.NavigateStartPage(page);
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.UserControl.GlobalMenu.BackPageHistory");
            }
        }

        public void ForwardPageHistory()
        {
            try
            {
                if (pageForwardHistory.Count > 0)
                {
                    isForwardPage = true;

                    // The last element is the page most recently left by a back step.
                    string page = pageForwardHistory.Last();

                    pageForwardHistory.RemoveAt(pageForwardHistory.Count - 1);

                    mainWindow.NavigateStartPage(page);
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.UserControl.GlobalMenu.ForwardPageHistory");
            }
        }

        private void Close_CmdExecuted(object sender, RoutedEventArgs e)
        {
            mainWindow.CloseMainWindow();
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // Minimized matches neither branch, so the items keep the state they had before
            // minimizing.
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

        private void MenuItem_WindowMaximized_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.WindowState = WindowState.Maximized;
        }

        private void MenuItem_WindowMinimized_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.WindowState = WindowState.Minimized;
        }

        private void MenuItem_WindowNormal_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.WindowState = WindowState.Normal;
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

        private void InfomationButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("infomation");
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("home");
        }

        private void NotificationButton_Click(object sender, RoutedEventArgs e)
        {
            // Acts as a toggle: a second click closes the popup without reloading it.
            if (NotificationPopup.IsOpen == true)
            {
                NotificationPopup.IsOpen = false;
            }
            else
            {
                OpenNotificationPopup();
            }
        }

        private void ItemBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var ItemBox = (Border)sender;
                // Tag must hold the NotificationItem for this row; any other value makes the cast
                // throw, and the error is logged.
                NotificationItem item = (NotificationItem)ItemBox.Tag;

                mainWindow.NotificationAct(item.acttype, item.actvalue);

                Notification notification = new Notification();
                // Marks the item read with the value 1, then refreshes the list on the information
                // page so it shows the change.
                notification.UpdateIsRead(item.id, 1);
                mainWindow.InfomationPage.ListPage.ResetNotificationListView();

                NotificationPopup.IsOpen = false;

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.UserControl.GlobalMenu.");
            }
        }

        private void NotificationPopup_Closed(object sender, EventArgs e)
        {

        }

        private void OpenInfomationButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mainWindow.NavigatePage("infomation");
            NotificationPopup.IsOpen = false;
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("settings", "generalsettings");
            NotificationPopup.IsOpen = false;
        }

        private void PageBackButton_Click(object sender, RoutedEventArgs e)
        {
            BackPageHistory();
        }

        private void PageForwardButton_Click(object sender, RoutedEventArgs e)
        {
            ForwardPageHistory();
        }

        /// <summary>
        /// Each load resets the window to Normal so the window-state items start from a known
        /// state. It then follows later state changes and checks for a newer version.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(mainWindow != null)
            {
                mainWindow.WindowState = WindowState.Normal;
                mainWindow.StateChanged += MainWindow_StateChanged;
                CheckNewVersion();
            }
        }
    }
}
