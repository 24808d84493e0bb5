/*
 * Calls niconico's web APIs through one CookieContainer shared by every request, so login cookies
 * carry into later calls. GetId takes the id from a watch URL. GetThumbinfoAsync reads the
 * getthumbinfo XML. GetCookie logs in when both credentials are set and opens the watch page.
 * GetVideoUrl reads the media URL from getflv's form-encoded answer. GetCookie replaces the
 * container, so it has to run before GetVideoUrl for that call to send the session. MessageEvent
 * carries progress text.
 */
namespace DogaRec.Class
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    /// <summary>
    /// getthumbinfo で得た動画情報
    /// </summary>
    public class Thumbinfo
    {
        public string video_id;
        public string title;
        public string movie_type;
        /// <summary>視聴ページのURL (watch_url)</summary>
        public string DownloadUrl;
    }

    /// <summary>
    /// ニコニコ動画: 動画id、動画情報、ログインクッキー、動画URLの取得
    /// </summary>
    public class NicoVideo
    {
        public delegate void MessageMethodDelegate(string message);
        public event MessageMethodDelegate MessageEvent;

        public string ThumbinfoUrl = "https://ext.nicovideo.jp/api/getthumbinfo/";
        public string LoginUrl = "https://account.nicovideo.jp/api/v1/login?site=niconico";
        public string GetFlvUrl = "https://flapi.nicovideo.jp/api/getflv/";

        private readonly string loginId;
        private readonly string loginPwd;
        /// <summary>
        /// Each Request stores cookies the server sets here and sends them on later calls.
        /// </summary>
        private CookieContainer cookieContainer = new CookieContainer();

        public NicoVideo(string id, string pwd)
        {
            loginId = id;
            loginPwd = pwd;
        }

        /// <summary>
        /// 視聴URLから動画id (sm9 など) を取り出す。無ければ ""
        /// </summary>
        public string GetId(Uri uri)
        {
            // Two lowercase letters and digits at the end of the path, with an optional trailing
            // slash. "/watch/sm9" gives "sm9", while "/watch/SM9" and "/watch/123" give "".
            var m = Regex.Match(uri.AbsolutePath, @"(?:^|/)([a-z]{2}\d+)/?$");
            return m.Success ? m.Groups[1].Value : "";
        }

        public async Task<Thumbinfo> GetThumbinfoAsync(string id)
        {
            Message("動画情報取得: " + id);
            // Request is synchronous, so it runs on the thread pool. Malformed XML throws to the
            // caller.
            var xml = XDocument.Parse(await Task.Run(() => Request(ThumbinfoUrl + id, null)));
            var root = xml.Root;
            // Any status other than "ok" throws a WebException with the API's error description,
            // or with fixed text when there is none.
            if ((string)root.Attribute("status") != "ok")
            {
                throw new WebException((string)root.Element("error")?.Element("description") ?? "getthumbinfo failed");
            }
            var thumb = root.Element("thumb");
            // A missing child element leaves its field null, because casting a null XElement to
            // string gives null.
            return new Thumbinfo
            {
                video_id = (string)thumb.Element("video_id"),
                title = (string)thumb.Element("title"),
                movie_type = (string)thumb.Element("movie_type"),
                DownloadUrl = (string)thumb.Element("watch_url"),
            };
        }

        /// <summary>
        /// ログインして視聴ページを開き、そのクッキーを返す
        /// </summary>
        public CookieContainer GetCookie(string id, string downloadUrl, string dir, string file)
        {
            cookieContainer = new CookieContainer();
            // Without both values, only the watch page is requested, with no login.
            if (!string.IsNullOrEmpty(loginId) && !string.IsNullOrEmpty(loginPwd))
            {
                Message("ログイン");
                // The login answer is not read; only the cookies it sets are kept.
                Request(LoginUrl, "mail_tel=" + Uri.EscapeDataString(loginId) + "&password=" + Uri.EscapeDataString(loginPwd));
            }
            // dir and file are used only in this message.
            Message("視聴ページ: " + id + " -> " + Path.Combine(dir, file));
            Request(downloadUrl, null);
            return cookieContainer;
        }

        /// <summary>
        /// getflv の答えの url= の値 (動画のURL)
        /// </summary>
        public string GetVideoUrl(string id)
        {
            // An answer such as "thread_id=1&url=abc%2Fdef&l=30" gives "abc/def". The first url=
            // pair wins, and none gives "".
            foreach (var pair in Request(GetFlvUrl + id, null).Split('&'))
            {
                if (pair.StartsWith("url="))
                {
                    // Plus signs become spaces first, because form encoding uses '+' for a space
                    // and UnescapeDataString leaves '+' alone.
                    return Uri.UnescapeDataString(pair.Substring(4).Replace('+', ' '));
                }
            }
            return "";
        }

        private string Request(string url, string postData)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookieContainer;
            // A null postData sends a GET.
            if (postData != null)
            {
                var body = Encoding.UTF8.GetBytes(postData);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var s = request.GetRequestStream())
                {
                    s.Write(body, 0, body.Length);
                }
            }
            // GetResponse throws a WebException for an error status.
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private void Message(string message)
        {
            MessageEvent?.Invoke(message);
        }
    }
}
