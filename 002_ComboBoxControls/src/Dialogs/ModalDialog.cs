/*
 * Builds a dialog window around a caller's content view, with a row of buttons beneath it.
 * ButtonListView stacks the content above a right-aligned button row and passes each button click
 * to its ButtonModel action. ModalDialog creates a window for that view and shows it either as an
 * application modal session, when no parent window is given, or as a sheet on the parent. Close
 * ends whichever presentation began, detaches from the window and raises the dismiss handlers.
 * Closing the window by hand goes through the same path.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AppServices;
using Resources;
using Foundation;
using AppKit;
using CoreGraphics;

namespace Dialogs
{
    public class ButtonListView : NSView
    {
        const float height = 28;
        const float spacing = 8;


        /// <summary>
        /// Flipped coordinates put y = 0 at the top, so the content sits at the top and the button
        /// row below it.
        /// </summary>
        public override bool IsFlipped => true;


        NSView view;
        List<NSButton> buttonList = new List<NSButton>();

        
        public ButtonListView(NSView view, string title)
        {
            this.view = view;

            AddSubview(view);

            // The height reserves room under the content for one button row, with spacing above
            // and below: a 200-point-tall content view at y = 0 gives 244.
            this.Frame = new CGRect(0, 0, view.Frame.Width, view.Frame.Bottom + height + spacing * 2);
        }
        
        
        public void SetButtons(List<ButtonModel> buttons)
        {
            // Old buttons are removed before new ones are built, so repeated calls replace the row
            // instead of adding to it.
            foreach (var a_button in buttonList) a_button.RemoveFromSuperview();
            buttonList.Clear();
            foreach (var button in buttons)
            {
                var newButton = new NSButton();
                newButton.Title = button.ButtonTitle;
                newButton.BezelStyle = NSBezelStyle.RegularSquare;
                // Each lambda captures its own ButtonModel from the loop, so every button runs the
                // action it was built for.
                newButton.Activated += (sender, e) => button.action();
                buttonList.Add(newButton);
                AddSubview(newButton);
            }
            Layout();
        }


        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            Layout();
        }


        public override void Layout()
        {
            // Content fills the top and leaves the reserved strip: with a height of 244, the
            // content gets 200.
            view.Frame = new CGRect(0, 0, Bounds.Width, Bounds.Height - height - spacing * 2);

            // Top of the button row: 244 - 28 - 8 = 208, which leaves 8 points below the buttons.
            nfloat maxH = Frame.Height - height - spacing;
            nfloat maxW = Bounds.Width;
            // Walks from the last button, so the last one sits at the right edge and earlier ones
            // are placed to its left.
            for (int i= buttonList.Count-1;i>=0;i--)
            {
                buttonList[i].SizeToFit();
                // Each button is at least 100 points wide: in a 400-wide view a 100-wide last
                // button lands at x = 292, and the next one ends 8 points before that.
                var width = Math.Max(100, buttonList[i].Bounds.Width);
                buttonList[i].Frame = new CGRect(maxW - spacing - width, maxH, width, height);
                maxW = buttonList[i].Frame.Left;
            }
        }
    }

    public class ModalDialog
    {
        CancellationTokenSource tokenSource;

        NSWindow window;
        NSView view;
        bool _IsDisplayed;
        bool _IsModal;
        
        EventHandler _OnDismiss;
        
        NSWindow parentWindow;
        ButtonListView bodyView;
        nint session;
        bool cancelled;

        public CancellationTokenSource GetCancellation()
        {
            return tokenSource;
        }


        NSWindow Window
        {
            get
            {
                return window;
            }
            set
            {
                window = value;
            }
        }
        


        public NSView GetContentView()
        {
            return view;
        }
        


        public bool IsPresented
        {
            get
            {
                return _IsDisplayed;
            }
            private set
            {
                _IsDisplayed = value;
            }
        }
        


        public bool IsModal
        {
            get
            {
                return _IsModal;
            }
            private set
            {
                _IsModal = value;
            }
        }
        


        public void AddClosedHandler(EventHandler value)
        {
            while (true)
            {
                var oldHandler = _OnDismiss;
                var newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
                if (Interlocked.CompareExchange(ref _OnDismiss, newHandler, oldHandler) == oldHandler)
                    break;
            }
        }

        public void RemoveClosedHandler(EventHandler value)
        {
            while (true)
            {
                var oldHandler = _OnDismiss;
                var newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
                if (Interlocked.CompareExchange(ref _OnDismiss, newHandler, oldHandler) == oldHandler)
                    break;
            }
        }
        
        
        public ModalDialog(NSView bodyView, string appendTitle = "")
            : this(null, bodyView, appendTitle)
        { }


        public ModalDialog(NSWindow parentWindow, NSView bodyView, string appendTitle = "")
        {
            // No parent window means a standalone modal window; a parent means a document-modal
            // sheet attached to it.
            IsModal = parentWindow == null;
            this.parentWindow = parentWindow;
            view = bodyView;
            this.bodyView = new ButtonListView(bodyView, appendTitle);
            this.bodyView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

            var frame = new CGRect(0, 0, this.bodyView.Frame.Width, this.bodyView.Frame.Height);
            // Window size comes from the wrapper view, which already includes the button strip.
            Window = new DialogWindow(frame, IsModal ? NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Resizable : NSWindowStyle.DocModal);
            
            if (IsModal)
            {
                Window.Title = AppHost.AppName + Strings.De + appendTitle;
            }
            Window.ContentView = this.bodyView;
            // Closing the window directly, for example with its close button, runs Close so the
            // session or sheet ends and the handlers fire.
            Window.WillClose += window_WillClose;
            Window.Center();
        }


        public void RunModal()
        {
            IsPresented = true;
            // BeginModalSession returns at once; the session token is kept for EndModalSession in
            // Close.
            session = NSApplication.SharedApplication.BeginModalSession(Window);
        }


        public void ShowSheet()
        {
            IsPresented = true;
            NSApplication.SharedApplication.BeginSheet(Window, parentWindow);
        }


        public void SetButtons(List<ButtonModel> buttons)
        {
            bodyView.SetButtons(buttons);
        }


        void window_WillClose(object sender, EventArgs e)
        {
            // Skipped when Close is already running or has already run.
            if (!cancelled)
                Close();
        }


        public void Close()
        {
            if (cancelled)
                return;

            // Set first so any re-entrant or later call returns at once, which keeps the dismiss
            // handlers to a single firing.
            cancelled = true;

            if (IsPresented)
            {
                IsPresented = false;
                if (IsModal)
                {
                    NSApplication.SharedApplication.EndModalSession(session);
                    Window.OrderOut(Window);
                }
                else
                {
                    NSApplication.SharedApplication.EndSheet(Window);
                    Window.OrderOut(Window);
                }
            }
            if (Window != null)
            {
                // Unhooking before dropping the reference keeps a later close of that window from
                // calling back into this dialog.
                Window.WillClose -= window_WillClose;
                Window = null;
            }
            _OnDismiss?.Invoke(this, new EventArgs());
        }
    }
}
