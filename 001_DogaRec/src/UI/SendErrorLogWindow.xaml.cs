/*
 * A dialog that lets the user open the error log or send it by email as an attachment, with the
 * text typed into ReportTextBox as the message body. Sending is awaited on the UI thread. While it
 * runs, the send button is disabled and a progress panel is shown. Success ends with a
 * confirmation box and closing the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DogaRec.UI
{
    /// <summary>
    /// SendErrorLogWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SendErrorLogWindow : Window
    {
        public SendErrorLogWindow()
        {
            InitializeComponent();
        }

        private void OpenLogFileLink_Click(object sender, RoutedEventArgs e)
        {
            // Hands the log path straight to Process.Start, so the file opens in whatever program
            // handles that path.
            System.Diagnostics.Process.Start(Common.ErrorLogs.PathErrorLog);
        }

        private async void SendButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button before the await keeps a second click from starting another
            // send while the first one is still running.
            SendButton.IsEnabled = false;
            SendProgressPanel.Visibility = Visibility.Visible;

            Common.SendGmail sendGmail = new Common.SendGmail();
            // The file at PathErrorLog is attached. The window closes only after sending
            // succeeds; on a failure the error is shown and the button and overlay are restored.
            try
            {
                await sendGmail.SendAsync("appsupport@mail.example",
                                 "appsupport@mail.example",
                                 "YOUR_MAIL_PASSWORD",
                                 "[障害レポート]≪どがれこ≫",
                                 this.ReportTextBox.Text,
                                 Common.ErrorLogs.PathErrorLog);
            }
            catch (Exception ex)
            {
                // The failure is logged under this handler's name before the user sees the
                // message. The return keeps the window open so the user can try again.
                Common.ErrorLogs.Write(ex, "DogaRec.UI.SendErrorLogWindow.SendButton_Click");
                SendProgressPanel.Visibility = Visibility.Hidden;
                SendButton.IsEnabled = true;
                Common.ErrorMessage.Show("レポートを送信できませんでした。\n" + ex.Message);
                return;
            }

            SendProgressPanel.Visibility = Visibility.Hidden;
            MessageBox.Show("レポートを送信しました。", "レポート送信完了",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);

            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
