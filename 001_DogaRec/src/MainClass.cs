/*
 * Starts the app: sets up AppKit, then runs its event loop until quit.
 */
using AppKit;
using Foundation;

namespace DogaRec
{
    static class MainClass
    {
        static void Main(string[] args)
        {
            NSApplication.Init();
            NSApplication.Main(args);
        }
    }
}
