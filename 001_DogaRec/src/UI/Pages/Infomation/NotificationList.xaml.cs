/*
 * Shows the notification list from the database each time the page loads. A click runs the item's
 * action through the main window, then marks the item read both in the database and on the item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DogaRec.Common;
using DogaRec.DB.Sqlite;

namespace DogaRec.UI.Pages.Infomation
{
    /// <summary>
    /// お知らせ一覧
    /// </summary>
    public partial class NotificationList : Page
    {
        /// <summary>
        /// Read once, when the page is made. If the main window is not a MainWindow, this is null
        /// and a click ends in the logged exception.
        /// </summary>
        private MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

        public NotificationList()
        {
            InitializeComponent();
        }

        public void ResetNotificationListView()
        {
            try
            {
                // Builds fresh items from all rows each time, so any earlier in-memory changes to
                // items are replaced.
                NotificationListView.ItemsSource = NotificationItem.SetNotificationItemFromDataView(new Notification().GetAll());
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.Pages.Infomation.NotificationList.ResetNotificationListView");
            }
        }

        /// <summary>
        /// As in the notification popup: the notification's action runs, then it is marked read.
        /// </summary>
        private void NotificationItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var item = (NotificationItem)((FrameworkElement)sender).Tag;
                mainWindow.NotificationAct(item.acttype, item.actvalue);
                // If the database update throws, isRead stays false on the item.
                new Notification().UpdateIsRead(item.id, 1);
                item.isRead = true;
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.UI.Pages.Infomation.NotificationList.NotificationItem_MouseLeftButtonDown");
            }
        }

        /// <summary>
        /// Runs on every load, including each return to this page.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ResetNotificationListView();
        }
    }
}
