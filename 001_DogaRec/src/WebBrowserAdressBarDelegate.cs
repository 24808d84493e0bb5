/*
 * Lets Return in the address bar trigger a load: the text field delegate catches the newline
 * command, calls the owning ViewController's LoadVideoBrowserAddressBar and marks it handled;
 * every other command returns false and keeps its normal handling.
 */
using Foundation;
using AppKit;
using CoreFoundation;

namespace DogaRec
{
    public class WebBrowserAdressBarDelegate : NSTextFieldDelegate
    {
        public ViewController ParentViewController { get; set; }
        public WebBrowserAdressBarDelegate(ViewController parentViewController) : base()
        {
            ParentViewController = parentViewController;
        }

        [Export("control:textView:doCommandBySelector:")]
        public override bool DoCommandBySelector(NSControl control, NSTextView textView, ObjCRuntime.Selector commandSelector)
        {
            if (commandSelector.Name == "insertNewline:")
            {
                ParentViewController.LoadVideoBrowserAddressBar();
                return true;
            }

            return false;
        }
    }
}
