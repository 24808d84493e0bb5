// Plain stand-in for Xamarin.Mac (ObjCRuntime, Security, and the namespaces the program names in using lines
// only): only the members the macOS program's files use, so that the program runs here in a terminal.
using System;
using System.Diagnostics;
using System.Linq;
using Foundation;

namespace ObjCRuntime
{
    public class Selector
    {
        public Selector(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Security
{
    [Flags]
    public enum AuthorizationFlags { Defaults = 0 }

    /// <summary>Starts a tool as the platform does after the user has given the administrator's password.</summary>
    public class Authorization : IDisposable
    {
        public static Authorization Create(AuthorizationFlags flags) { return new Authorization(); }

        public int ExecuteWithPrivileges(string pathToTool, AuthorizationFlags flags, string[] args)
        {
            var arguments = string.Join(" ", args.Select(a => "\"" + a.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""));
            Terminal.Print("authorize: " + pathToTool + " " + arguments);
            try
            {
                Process.Start(new ProcessStartInfo(pathToTool, arguments) { UseShellExecute = false });
                return 0;
            }
            catch (Exception)
            {
                return -60031; // errAuthorizationToolExecuteFailure
            }
        }

        public void Dispose() { }
    }
}

namespace CoreGraphics { static class NamedInUsingLinesOnly { } }
namespace SystemConfiguration { static class NamedInUsingLinesOnly { } }
namespace CoreFoundation { static class NamedInUsingLinesOnly { } }
