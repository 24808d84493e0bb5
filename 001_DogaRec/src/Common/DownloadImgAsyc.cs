/*
 * Downloads an image from a URL and writes its bytes to a file, creating the target folder first.
 * Any failure is logged and swallowed, so callers awaiting it never see an exception.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace DogaRec.Common
{
    /// <summary>
    /// 画像 (サムネイル) を非同期でダウンロードして保存する
    /// </summary>
    public static class DownloadImgAsyc
    {
        public static async Task Async(string url, string path)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var bytes = await client.GetByteArrayAsync(url);
                    // The folder is made only after the download succeeds, so a failed request
                    // creates no folder.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, bytes);
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "DogaRec.Common.DownloadImgAsyc.Async", url);
            }
        }
    }
}
