// Plain stand-in for Xamarin.Mac (Foundation): only the members the macOS program's files use, so that the
// program runs here in a terminal. The main thread and the terminal output live here too.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Foundation
{
    /// <summary>The name under which the storyboard finds a class (customClass).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>A method the platform calls by its selector.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector) { Selector = selector; }
        public string Selector { get; }
    }

    /// <summary>A property the storyboard sets to one of its views.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OutletAttribute : Attribute { }

    /// <summary>A method a storyboard control calls when clicked.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute : Attribute
    {
        public ActionAttribute(string selector) { Selector = selector; }
        public string Selector { get; }
    }

    public class NSObject : IDisposable
    {
        public NSObject() { }
        protected NSObject(IntPtr handle) { }

        /// <summary>Runs the action on the main thread and returns when it is done.</summary>
        public void InvokeOnMainThread(Action action) { MainLoop.Invoke(action); }

        public void Dispose() { }
    }

    public class NSNotification : NSObject { }

    public class NSObservedChange { }

    public class NSUrl : NSObject
    {
        public NSUrl(string urlString)
        {
            // Like URLWithString:, text that is no well-formed URL (spaces, non-ASCII letters) gives no URL.
            if (urlString == null || !Uri.IsWellFormedUriString(urlString, UriKind.RelativeOrAbsolute))
                throw new Exception("Could not initialize an instance of the type 'Foundation.NSUrl': the native 'initWithString:' method returned nil.");
            AbsoluteString = urlString;
        }

        public static NSUrl FromFilename(string path) { return new NSUrl(new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri); }

        public static implicit operator NSUrl(Uri uri) { return new NSUrl(uri.AbsoluteUri); }

        public string AbsoluteString { get; }
        public NSUrl AbsoluteUrl { get { return this; } }
        public string Path { get { return AbsoluteString.Contains("://") ? new Uri(AbsoluteString).LocalPath : Uri.UnescapeDataString(AbsoluteString); } }
        public override string ToString() { return AbsoluteString; }
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url) { Url = url; }
        internal NSUrl Url { get; }
    }

    /// <summary>Keeps its values for the run.</summary>
    public class NSUserDefaults : NSObject
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults();

        public string StringForKey(string key)
        {
            lock (values) return values.TryGetValue(key, out var value) ? value : null;
        }

        public void SetString(string value, string key)
        {
            lock (values) values[key] = value;
        }
    }

    /// <summary>The main thread: runs queued actions one at a time (and await continuations started on it).</summary>
    internal static class MainLoop
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread main;

        sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { MainLoop.Post(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state) { Invoke(() => d(state)); }
        }

        internal static void Start()
        {
            main = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new Context());
        }

        internal static void Post(Action action) { queue.Add(action); }

        internal static void Invoke(Action action)
        {
            if (main == null || Thread.CurrentThread == main)
            {
                action();
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } finally { done.Set(); } });
                done.Wait();
            }
        }

        /// <summary>Runs queued actions until done() says so; an action's error is printed, not fatal.</summary>
        internal static void Run(Func<bool> done)
        {
            while (!done())
            {
                var action = queue.Take();
                try { action(); }
                catch (Exception ex) { Terminal.Print("error: " + ex.GetBaseException().Message); }
            }
        }
    }

    /// <summary>Standard output, one line per change, UTF-8.</summary>
    internal static class Terminal
    {
        static readonly TextWriter output = TextWriter.Synchronized(
            new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true });

        internal static void Print(string line) { output.WriteLine(line.Replace("\r", "").Replace("\n", "\\n")); }
    }
}
