/*
 * Reports whether the internet is reachable. It checks the local network state first, then sends a
 * HEAD request to the given URL.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace DogaRec.Common
{
    /// <summary>
    /// インターネット接続の確認
    /// </summary>
    public static class NetworkAvailabe
    {
        /// <summary>
        /// ネットワークがあり、url が応答を返せば true (HTTPのエラー応答も接続ありとみなす)
        /// </summary>
        public static bool IsInternetConnected(string url)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return false;
            }
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                // After 5000 ms with no reply, GetResponse throws a WebException with no Response,
                // which reaches the last catch and returns false.
                request.Timeout = 5000;
                using (request.GetResponse())
                {
                }
                return true;
            }
            catch (WebException ex) when (ex.Response != null)
            {
                ex.Response.Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
