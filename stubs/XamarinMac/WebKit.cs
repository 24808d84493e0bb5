// Plain stand-in for Xamarin.Mac (WebKit): only the members the macOS program's files use, so that the
// program runs here in a terminal. The web view draws nothing: it fetches the page for its <title>.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using AppKit;
using Foundation;

namespace WebKit
{
    /// <summary>Its methods are called by their exported selectors (webView:didFinishNavigation: ...).</summary>
    public interface IWKNavigationDelegate { }

    public class WKNavigation : NSObject { }

    public class WKWebView : NSView
    {
        NSUrl url;
        string title;
        int loads;

        public IWKNavigationDelegate NavigationDelegate { get; set; }
        public string CustomUserAgent { get; set; }
        public NSUrl Url { get { return url; } private set { Show("url", ref url, value); } }
        public string Title { get { return title; } private set { Show("title", ref title, value); } }
        public bool IsLoading { get; private set; }
        public double EstimatedProgress { get; private set; }
        public bool CanGoBack { get { return loads > 1; } }
        public bool CanGoForward { get { return false; } }

        /// <summary>Sets Url at once; Title, commit and finish follow when the page has been fetched.</summary>
        public WKNavigation LoadRequest(NSUrlRequest request)
        {
            var navigation = new WKNavigation();
            var target = request.Url;
            string userAgent = CustomUserAgent;
            loads++;
            Url = target;
            EstimatedProgress = 0.1;
            IsLoading = true;
            Call("webView:didStartProvisionalNavigation:", navigation);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                string page = null;
                try
                {
                    var web = (HttpWebRequest)WebRequest.Create(target.AbsoluteString);
                    web.UserAgent = userAgent;
                    using (var response = web.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream()))
                        page = reader.ReadToEnd();
                }
                catch (Exception) { }
                MainLoop.Post(() =>
                {
                    if (Url != target) return; // a newer load took its place
                    if (page != null)
                    {
                        var m = Regex.Match(page, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        Title = m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value.Trim()) : "";
                        Call("webView:didCommitNavigation:", navigation);
                    }
                    EstimatedProgress = 1;
                    IsLoading = false;
                    if (page != null) Call("webView:didFinishNavigation:", navigation);
                });
            });
            return navigation;
        }

        void Call(string selector, WKNavigation navigation)
        {
            if (NavigationDelegate == null) return;
            foreach (var m in NavigationDelegate.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.GetCustomAttribute<ExportAttribute>()?.Selector == selector)
                    m.Invoke(NavigationDelegate, new object[] { this, navigation });
        }
    }
}
