// Plain stand-in for Xamarin.Mac (AppKit's NSApplication and the storyboard): it lets the macOS program run here
// in a terminal. NSApplication.Main reads Info.plist's NSMainStoryboardFile beside the program, loads that
// storyboard as the platform would (the app delegate; the initial controller with its outlets and actions;
// segues on PerformSegue), calls ViewDidLoad and DidFinishLaunching, and runs the main thread.
//
// Input, one line each on standard input:
//   type NAME TEXT      TEXT typed into the text field NAME (its outlet name), then Return: a field with a
//                       delegate gets insertNewline: (the address bar loads its URL)
//   click SELECTOR      a click on the control or menu item whose action is SELECTOR, e.g. "click VideoUrlSearch:"
//                       (the newest window that has it)
//   row N COLUMN        a click on the button in row N (from 0) and column COLUMN of the results table
//   folder PATH         the folder chosen in the open panel that is waiting (any other line cancels it)
//   quit                the main window is closed (also at the end of the input)
// Output, one line each: "NAME.text|hidden|enabled|progress|url|title = VALUE" when a view shows something
// new, "TABLE.rows = N" and "TABLE[ROW].COLUMN = TEXT", "window: CLASS", "alert: MESSAGE | INFORMATIVE",
// "open panel: MESSAGE | FOLDER", "open: URL", "error: MESSAGE".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSApplication : NSObject
    {
        internal static readonly NSApplication Shared = new NSApplication();
        internal NSApplicationDelegate Delegate { get; set; }

        /// <summary>Nothing to bind here: the platform is managed code.</summary>
        public static void Init() { }

        public static void Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            var plist = XDocument.Load(Path.Combine(folder, "Info.plist")).Descendants("key")
                .First(k => k.Value == "NSMainStoryboardFile").ElementsAfterSelf().First().Value;
            Storyboard.Main = new Storyboard(Path.Combine(folder, plist + ".storyboard"), Assembly.GetEntryAssembly());
            MainLoop.Start();
            Storyboard.Main.Launch();
            new Thread(ReadInput) { IsBackground = true }.Start();
            MainLoop.Run(() => Storyboard.Main.Terminated);
            Environment.Exit(0);
        }

        static void ReadInput()
        {
            var input = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
            string line;
            while ((line = input.ReadLine()) != null)
            {
                var text = line;
                MainLoop.Post(() => Storyboard.Main.Handle(text));
            }
            MainLoop.Post(() => Storyboard.Main.Handle("quit"));
        }
    }

    /// <summary>Builds the scenes of a storyboard file and hands the user's lines to them.</summary>
    internal sealed class Storyboard
    {
        internal static Storyboard Main;
        internal bool Terminated;
        readonly XElement document;
        readonly Assembly program;
        readonly Dictionary<string, NSView> views = new Dictionary<string, NSView>();
        readonly List<Tuple<string, object, MethodInfo, NSObject>> actions = new List<Tuple<string, object, MethodInfo, NSObject>>();
        NSViewController mainController;

        static readonly Dictionary<string, Func<NSObject>> viewTypes = new Dictionary<string, Func<NSObject>>
        {
            { "textField", () => new NSTextField() }, { "button", () => new NSButton() },
            { "progressIndicator", () => new NSProgressIndicator() }, { "scrollView", () => new NSScrollView() },
            { "tableView", () => new NSTableView() }, { "tableColumn", () => new NSTableColumn() },
            { "pathControl", () => new NSPathControl() }, { "tabView", () => new NSTabView() },
            { "wkWebView", () => new WebKit.WKWebView() }, { "menuItem", () => new NSObject() },
        };

        internal Storyboard(string path, Assembly program)
        {
            document = XDocument.Load(path).Root;
            this.program = program;
        }

        XElement ById(string id) { return document.Descendants().First(e => (string)e.Attribute("id") == id); }

        /// <summary>The app delegate, then the initial controller (through its window controller).</summary>
        internal void Launch()
        {
            Instantiate(document.Descendants("application").First().Ancestors("scene").First());
            var initial = ById((string)document.Attribute("initialViewController"));
            if (initial.Name == "windowController")
                initial = ById((string)initial.Descendants("segue").First(s => (string)s.Attribute("kind") == "relationship").Attribute("destination"));
            mainController = Show(initial);
            mainController.ViewDidLoad();
            NSApplication.Shared.Delegate?.DidFinishLaunching(new NSNotification());
        }

        NSViewController Show(XElement controllerElement)
        {
            var objects = Instantiate(controllerElement.Ancestors("scene").First());
            return (NSViewController)objects[(string)controllerElement.Attribute("id")];
        }

        internal void PerformSegue(NSViewController source, string identifier, NSObject sender)
        {
            var segue = source.Element.Element("connections").Elements("segue").First(s => (string)s.Attribute("identifier") == identifier);
            var destination = Show(ById((string)segue.Attribute("destination")));
            source.PrepareForSegue(new NSStoryboardSegue(identifier, destination), sender);
            Terminal.Print("window: " + destination.GetType().Name);
            destination.ViewDidLoad();
        }

        /// <summary>Creates a scene's objects, sets their outlets and wires their actions.</summary>
        Dictionary<string, object> Instantiate(XElement scene)
        {
            var objects = new Dictionary<string, object>();
            foreach (var e in scene.Descendants().Where(x => x.Attribute("id") != null))
            {
                var o = Create(e, objects);
                if (o != null) objects[(string)e.Attribute("id")] = o;
            }
            foreach (var outlet in scene.Descendants("outlet"))
            {
                var owner = objects[(string)outlet.Parent.Parent.Attribute("id")];
                var value = objects[(string)outlet.Attribute("destination")];
                string name = (string)outlet.Attribute("property");
                Property(owner.GetType(), name).SetValue(owner, value);
                if (value is NSView view)
                {
                    view.Name = name;
                    views[name] = view;
                }
            }
            foreach (var action in scene.Descendants("action"))
            {
                objects.TryGetValue((string)action.Attribute("target"), out var target);
                string selector = (string)action.Attribute("selector");
                var method = target?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.GetCustomAttribute<ActionAttribute>()?.Selector == selector);
                if (method != null)
                    actions.Add(Tuple.Create(selector, target, method, (NSObject)objects[(string)action.Parent.Parent.Attribute("id")]));
            }
            return objects;
        }

        static PropertyInfo Property(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var p = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.DeclaredOnly);
                if (p != null) return p;
            }
            throw new MissingMemberException(name);
        }

        object Create(XElement e, Dictionary<string, object> objects)
        {
            string customClass = (string)e.Attribute("customClass");
            if (e.Name == "application") return NSApplication.Shared;
            if (e.Name == "customObject" || e.Name == "viewController")
            {
                var type = program.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == customClass);
                if (type == null) return null;
                if (e.Name == "customObject") return Activator.CreateInstance(type);
                var controller = (NSViewController)Activator.CreateInstance(type, IntPtr.Zero);
                controller.Element = e;
                return controller;
            }
            if (!viewTypes.TryGetValue(e.Name.LocalName, out var make)) return null;
            var o = make();
            var cell = e.Elements().FirstOrDefault(c => c.Name.LocalName.EndsWith("Cell"));
            if (o is NSView view) view.Hidden = (string)e.Attribute("hidden") == "YES";
            if (o is NSControl control) control.Enabled = (string)cell?.Attribute("enabled") != "NO";
            if (o is NSButton button) button.Title = (string)cell?.Attribute("title");
            else if (o is NSTextField field) field.StringValue = (string)cell?.Attribute("title");
            if (o is NSTableColumn column)
            {
                column.Identifier = (string)e.Attribute("identifier");
                // The table is created first: it is the column's ancestor in the file.
                var table = e.Ancestors("tableView").First();
                ((NSTableView)objects[(string)table.Attribute("id")]).Columns.Add(column);
            }
            return o;
        }

        /// <summary>One line of the user's input.</summary>
        internal void Handle(string line)
        {
            var words = line.Split(new[] { ' ' }, 3);
            if (NSOpenPanel.Waiting != null)
            {
                NSOpenPanel.Waiting.Answer(words[0] == "folder" ? line.Substring(7) : null);
                return;
            }
            switch (words[0])
            {
                case "type":
                    var field = (NSTextField)views[words[1]];
                    field.StringValue = words.Length > 2 ? words[2] : "";
                    field.Delegate?.DoCommandBySelector(field, new NSTextView(), new Selector("insertNewline:"));
                    break;
                case "click":
                    var action = actions.LastOrDefault(a => a.Item1 == words[1]);
                    if (action == null) Terminal.Print("no action " + words[1]);
                    else action.Item3.Invoke(action.Item2, new object[] { action.Item4 });
                    break;
                case "row":
                    views.Values.OfType<NSTableView>().Last().ClickCell(int.Parse(words[1]), words[2]);
                    break;
                case "quit":
                    mainController.ViewDidDisappear();
                    var appDelegate = NSApplication.Shared.Delegate;
                    if (appDelegate != null && appDelegate.ApplicationShouldTerminateAfterLastWindowClosed(NSApplication.Shared))
                    {
                        appDelegate.WillTerminate(new NSNotification());
                        Terminated = true;
                    }
                    break;
                default:
                    Terminal.Print("unknown line: " + line);
                    break;
            }
        }
    }
}
