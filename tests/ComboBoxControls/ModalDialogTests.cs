/*
 * Tests a dialog that wraps a body view and shows it either as an application-modal window or as a
 * sheet on a parent window. The first test checks button layout, that a click runs the button's
 * action, and that two closes raise the closed handler once and end the modal session. The second
 * checks that closing the sheet's own window and then the dialog still yields a single closed
 * event and detaches the sheet.
 */
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Dialogs;
using Xunit;

namespace Tests.ComboBoxControls
{
    [Collection("ComboBoxControls")]
    public class ModalDialogTests
    {
        [Fact]
        public void WindowLaysButtonsRightToLeftRunsThemAndClosesOnce()
        {
            var body = new NSView(new CGRect(0, 0, 300, 100));
            var dialog = new ModalDialog(body, "x");
            int closed = 0;
            bool pressed = false;
            dialog.AddClosedHandler((sender, e) => closed++);
            // Buttons are listed left to right, and the last one, "OK", is laid out at the right
            // edge.
            dialog.SetButtons(new List<ButtonModel>
            {
                new ButtonModel("A title much longer than a hundred points", () => { }),
                new ButtonModel("OK", () => pressed = true)
            });

            dialog.RunModal();
            var window = NSApplication.SharedApplication.ModalWindow;
            Assert.True(dialog.IsModal && dialog.IsPresented && window.IsVisible);

            var buttons = body.Superview.Subviews.OfType<NSButton>().ToList();
            // OK is 100 by 28 points at x 192, y 108, just above the 100-point-high body. The long
            // title makes the other button wider than 100 points, and its right edge sits at 184,
            // 8 points left of OK.
            Assert.Equal(new CGRect(192, 108, 100, 28).ToString(), buttons[1].Frame.ToString());
            Assert.True(buttons[0].Frame.Width > 100);
            Assert.Equal(184, (double)(buttons[0].Frame.X + buttons[0].Frame.Width));

            buttons[1].PerformClick(null);
            Assert.True(pressed);

            // The second Close must do nothing: the handler count stays 1, the window is hidden
            // and no modal window remains.
            dialog.Close();
            dialog.Close();
            Assert.Equal(1, closed);
            Assert.False(dialog.IsPresented || window.IsVisible);
            Assert.Null(NSApplication.SharedApplication.ModalWindow);
        }

        [Fact]
        public void SheetClosedByItsWindowEndsOnce()
        {
            var parent = new NSWindow(new CGRect(0, 0, 500, 400), NSWindowStyle.Titled);
            var dialog = new ModalDialog(parent, new NSView(new CGRect(0, 0, 200, 50)));
            int closed = 0;
            dialog.AddClosedHandler((sender, e) => closed++);

            dialog.ShowSheet();
            var sheet = parent.AttachedSheet;
            Assert.False(dialog.IsModal);
            Assert.NotNull(sheet);

            // The sheet window is closed directly before the dialog's own Close, so the dialog
            // must not count that end twice.
            sheet.Close();
            dialog.Close();
            Assert.Null(parent.AttachedSheet);
            Assert.Equal(1, closed);
        }
    }
}
