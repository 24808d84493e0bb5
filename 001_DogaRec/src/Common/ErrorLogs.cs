/*
 * Appends one tab-separated line per exception to error.log: the time, the place, an optional
 * message, then the exception text.
 */
using System;
using System.IO;

namespace DogaRec.Common
{
    /// <summary>
    /// エラーログ: 例外を発生箇所とともにログファイルへ追記する
    /// </summary>
    public static class ErrorLogs
    {
        public static string PathErrorLog = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DogaRec", "error.log");

        public static void Write(Exception ex, string place, string message = null)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PathErrorLog));
                File.AppendAllText(PathErrorLog, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\t" + place + "\t"
                    + (message == null ? "" : message + "\t") + ex + Environment.NewLine);
            }
            catch (IOException)
            {
            }
        }
    }
}
