/*
 * Application delegate that quits the app once its last window closes and opens a help web page in
 * the default browser when one of the Help menu actions fires. The launch and terminate hooks do
 * nothing.
 */
using AppKit;
using Foundation;

namespace DogaRec
{
    [Register("AppDelegate")]
    public partial class AppDelegate : NSApplicationDelegate
    {
        public AppDelegate()
        {
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
        }

        public override void WillTerminate(NSNotification notification)
        {
        }

        public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {
            // Returning true ends the process when the user closes the only window, instead of
            // leaving it running with no window.
            return true;
        }

        #region ヘルプメニューが選択された際の処理

        /// <summary>
        /// The Action attribute exports this method under the selector ShowHelpAsk:, which is how
        /// the menu item reaches it through the responder chain.
        /// </summary>
        [Action("ShowHelpAsk:")]
        void ShowHelpAsk(NSObject sender)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://app.example/report/"));
        }

        [Action("ShowHelpFAQ:")]
        void ShowHelpFAQ(NSObject sender)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://app.example/qa2/"));
        }

        [Action("ShowHelpHowToUse:")]
        void ShowHelpHowToUse(NSObject sender)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://app.example/howto/"));
        }

        #endregion
    }
}
