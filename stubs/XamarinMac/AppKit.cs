// Plain stand-in for Xamarin.Mac (AppKit): only the members the macOS program's files use, so that the
// program runs here in a terminal. Nothing is drawn: a view that the storyboard names prints a line when
// what it shows changes ("<Name>.text = ...", ".hidden", ".enabled", ".progress", ".url").
using System;
using System.Collections.Generic;
using System.Globalization;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSView : NSObject
    {
        bool hidden;
        internal string Name;

        public bool Hidden { get { return hidden; } set { Show("hidden", ref hidden, value); } }

        /// <summary>What the view shows as text, for the rows of a table.</summary>
        internal virtual string Text { get { return null; } }

        internal void Show<T>(string what, ref T field, T value)
        {
            bool changed = !EqualityComparer<T>.Default.Equals(field, value);
            field = value;
            if (changed && Name != null)
                Terminal.Print(Name + "." + what + " = " + Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }

    public class NSControl : NSView
    {
        bool enabled = true;
        string stringValue = "";

        public bool Enabled { get { return enabled; } set { Show("enabled", ref enabled, value); } }
        public string StringValue { get { return stringValue; } set { Show("text", ref stringValue, value ?? ""); } }
        internal override string Text { get { return StringValue; } }
    }

    public class NSButton : NSControl
    {
        string title = "";
        Action action;

        public string Title { get { return title; } set { Show("title", ref title, value ?? ""); } }
        internal override string Text { get { return Title; } }

        public static NSButton CreateButton(string title, Action action) { return new NSButton { title = title, action = action }; }

        /// <summary>A click on a button made in code.</summary>
        internal void Click() { action?.Invoke(); }
    }

    public class NSTextField : NSControl
    {
        public NSColor TextColor { get; set; }
        public NSTextFieldDelegate Delegate { get; set; }

        /// <summary>
        /// Only the text is set here; the AppKit label is also made not editable and not
        /// selectable, which no member of this stub models.
        /// </summary>
        public static NSTextField CreateLabel(string stringValue) { return new NSTextField { StringValue = stringValue }; }
    }

    public class NSTextFieldDelegate : NSObject
    {
        public virtual bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector) { return false; }
    }

    public class NSTextView : NSView { }

    public class NSProgressIndicator : NSView
    {
        double doubleValue;
        public double DoubleValue { get { return doubleValue; } set { Show("progress", ref doubleValue, value); } }
        /// <summary>
        /// StartAnimation and StopAnimation do nothing in this stub, while the AppKit indicator
        /// starts and stops its animation; only DoubleValue leaves a trace, as a ".progress" line.
        /// </summary>
        public void StartAnimation(NSObject sender) { }
        public void StopAnimation(NSObject sender) { }
    }

    public class NSScrollView : NSView { }

    public class NSTabView : NSView { }

    public class NSPathControl : NSControl
    {
        NSUrl url;
        public NSUrl Url { get { return url; } set { Show("url", ref url, value); } }
    }

    public class NSTableColumn : NSObject
    {
        public string Identifier { get; set; }
    }

    public class NSTableViewDataSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView) { return 0; }
    }

    public class NSTableViewDelegate : NSObject
    {
        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) { return null; }
    }

    /// <summary>Reloads its rows on the main thread after its data source or delegate is set, and prints them.</summary>
    public class NSTableView : NSView
    {
        NSTableViewDataSource dataSource;
        NSTableViewDelegate tableDelegate;
        bool reloadQueued;
        internal readonly List<NSTableColumn> Columns = new List<NSTableColumn>();
        readonly Dictionary<string, NSView> cells = new Dictionary<string, NSView>();

        public NSTableViewDataSource DataSource { get { return dataSource; } set { dataSource = value; QueueReload(); } }
        public NSTableViewDelegate Delegate { get { return tableDelegate; } set { tableDelegate = value; QueueReload(); } }

        void QueueReload()
        {
            if (reloadQueued) return;
            reloadQueued = true;
            MainLoop.Post(Reload);
        }

        void Reload()
        {
            reloadQueued = false;
            cells.Clear();
            int rows = dataSource == null ? 0 : (int)dataSource.GetRowCount(this);
            Terminal.Print(Name + ".rows = " + rows);
            for (int row = 0; row < rows; row++)
            {
                foreach (var column in Columns)
                {
                    var view = tableDelegate?.GetViewForItem(this, column, row);
                    if (view == null) continue;
                    cells[row + " " + column.Identifier] = view;
                    Terminal.Print(Name + "[" + row + "]." + column.Identifier + " = " + view.Text);
                }
            }
        }

        /// <summary>A click on the button shown in a row's column.</summary>
        internal void ClickCell(int row, string columnIdentifier)
        {
            if (cells.TryGetValue(row + " " + columnIdentifier, out var view) && view is NSButton button)
                button.Click();
            else
                Terminal.Print("no button in " + Name + "[" + row + "]." + columnIdentifier);
        }
    }

    public class NSColor : NSObject
    {
        readonly string name;
        NSColor(string name) { this.name = name; }
        public static NSColor Red { get; } = new NSColor("red");
        public static NSColor Black { get; } = new NSColor("black");
        public override string ToString() { return name; }
    }

    public class NSWindow : NSObject { }

    public enum NSAlertStyle : ulong { Warning = 0, Informational = 1 }

    /// <summary>Prints its texts; the sheet is answered at once.</summary>
    public class NSAlert : NSObject
    {
        public NSAlertStyle AlertStyle { get; set; }
        public string MessageText { get; set; }
        public string InformativeText { get; set; }

        /// <summary>
        /// The window argument is ignored and nothing is attached to it, whereas AppKit shows the
        /// alert as a sheet on that window.
        /// </summary>
        public nint RunSheetModal(NSWindow window)
        {
            Terminal.Print("alert: " + MessageText + " | " + InformativeText);
            return 1000; // NSAlertFirstButtonReturn
        }
    }

    /// <summary>Prints its message and waits for a "folder PATH" line (OK) or any other line (Cancel).</summary>
    public class NSOpenPanel : NSObject
    {
        internal static NSOpenPanel Waiting;
        nint result = -1;

        public static NSOpenPanel OpenPanel { get { return new NSOpenPanel(); } }
        public bool CanChooseFiles { get; set; }
        public bool CanChooseDirectories { get; set; }
        public bool CanCreateDirectories { get; set; }
        public string Message { get; set; }
        public NSUrl DirectoryUrl { get; set; }
        public NSUrl[] Urls { get; private set; } = new NSUrl[0];

        public nint RunModal()
        {
            Terminal.Print("open panel: " + Message + " | " + DirectoryUrl);
            Waiting = this;
            MainLoop.Run(() => result >= 0);
            return result;
        }

        internal void Answer(string folder)
        {
            Waiting = null;
            if (folder != null) Urls = new[] { NSUrl.FromFilename(folder) };
            result = folder != null ? 1 : 0;
        }
    }

    public class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        /// <summary>
        /// Opens nothing and always reports success, unlike NSWorkspace, which hands the URL to its
        /// default application and returns false when that fails.
        /// </summary>
        public bool OpenUrl(NSUrl url)
        {
            Terminal.Print("open: " + url);
            return true;
        }
    }

    public class NSStoryboardSegue : NSObject
    {
        internal NSStoryboardSegue(string identifier, NSObject destination) { Identifier = identifier; DestinationController = destination; }
        public string Identifier { get; }
        public NSObject DestinationController { get; }
    }

    public class NSViewController : NSObject
    {
        internal System.Xml.Linq.XElement Element;

        public NSViewController(IntPtr handle) : base(handle) { }

        public virtual void ViewDidLoad() { }
        public virtual void ViewDidAppear() { }
        public virtual void ViewDidDisappear() { }
        public virtual NSObject RepresentedObject { get; set; }
        public virtual void PrepareForSegue(NSStoryboardSegue segue, NSObject sender) { }
        public void PerformSegue(string identifier, NSObject sender) { Storyboard.Main.PerformSegue(this, identifier, sender); }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual void WillTerminate(NSNotification notification) { }
        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) { return false; }
    }
}
