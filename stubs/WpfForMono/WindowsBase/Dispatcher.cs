// A plain stand-in for WPF so that the Windows program's layer classes can run under Mono in the tests;
// the real program runs on Windows with real WPF.
using System;
using System.Threading;

[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Threading
{
    /// <summary>Runs work on the thread that created it (there is no message loop).</summary>
    public sealed class Dispatcher
    {
        readonly Thread thread = Thread.CurrentThread;

        public bool CheckAccess() => Thread.CurrentThread == thread;

        public void Invoke(Action callback) => callback();
    }

    public abstract class DispatcherObject
    {
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }
}
