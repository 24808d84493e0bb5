/*
 * Shows an error text in a modal message box titled エラー with a single OK button, blocking until it
 * is closed.
 */
using System.Windows;

namespace DogaRec.Common
{
    /// <summary>
    /// エラーをダイアログで知らせる
    /// </summary>
    public static class ErrorMessage
    {
        public static void Show(string message)
        {
            MessageBox.Show(message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
