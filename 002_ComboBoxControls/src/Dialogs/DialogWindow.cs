using AppKit;
using CoreGraphics;
using Foundation;

namespace Dialogs
{
    /// <summary>
    /// The window of a dialog; Escape closes it as its close button does.
    /// </summary>
    public class DialogWindow : NSWindow
    {
        public DialogWindow(CGRect frame, NSWindowStyle style) : base(frame, style)
        {
        }

        public override void CancelOperation(NSObject sender)
        {
            Close();
        }
    }
}
