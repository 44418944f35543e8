// Stand-in for Xamarin.Mac's AppKit windows and application: NSWindow, NSApplication (modal
// sessions and sheets) and NSWorkspace (URLs to open).
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    [Flags]
    public enum NSWindowStyle
    {
        Borderless = 0,
        Titled = 1,
        Closable = 2,
        Resizable = 8,
        DocModal = 64
    }

    public enum NSAlertStyle { Warning = 0, Informational = 1, Critical = 2 }

    public class NSWindow : NSResponder
    {
        NSView contentView;

        public NSWindow(CGRect contentRect, NSWindowStyle style)
        {
            Frame = contentRect;
            StyleMask = style;
        }

        public event EventHandler WillClose;

        public CGRect Frame { get; private set; }
        public NSWindowStyle StyleMask { get; }
        public string Title { get; set; } = string.Empty;
        public bool IsVisible { get; internal set; }
        public NSResponder FirstResponder { get; private set; }
        public NSWindow AttachedSheet { get; internal set; }
        public NSWindow SheetParent { get; internal set; }

        public NSView ContentView
        {
            get => contentView;
            set
            {
                if (contentView != null)
                    contentView.OwnWindow = null;
                contentView = value;
                value.OwnWindow = this;
                value.Frame = new CGRect(0, 0, Frame.Width, Frame.Height);
            }
        }

        /// <summary>
        /// Centres the window on a 1440 x 900 screen.
        /// </summary>
        public void Center()
        {
            // AppKit centres on the window's own screen and places it somewhat above the middle
            // rather than exactly halfway.
            Frame = new CGRect((1440 - Frame.Width) / 2, (900 - Frame.Height) / 2, Frame.Width, Frame.Height);
        }

        public void MakeKeyAndOrderFront(NSObject sender) => IsVisible = true;

        public void OrderOut(NSObject sender) => IsVisible = false;

        public void Close()
        {
            WillClose?.Invoke(this, EventArgs.Empty);
            IsVisible = false;
        }

        public bool MakeFirstResponder(NSResponder responder)
        {
            if (FirstResponder != null && !FirstResponder.ResignFirstResponder())
                return false;
            if (responder != null && !responder.BecomeFirstResponder())
                return false;
            FirstResponder = responder;
            return true;
        }
    }

    /// <summary>
    /// Keeps the open modal sessions (newest last) and which sheet hangs on which window.
    /// </summary>
    public class NSApplication : NSResponder
    {
        readonly List<KeyValuePair<nint, NSWindow>> sessions = new List<KeyValuePair<nint, NSWindow>>();
        nint lastSession;

        public static NSApplication SharedApplication { get; } = new NSApplication();

        public NSWindow ModalWindow => sessions.Count > 0 ? sessions[sessions.Count - 1].Value : null;

        public nint BeginModalSession(NSWindow window)
        {
            window.IsVisible = true;
            sessions.Add(new KeyValuePair<nint, NSWindow>(++lastSession, window));
            return lastSession;
        }

        public void EndModalSession(nint session)
        {
            int index = sessions.FindIndex(s => s.Key == session);
            if (index < 0)
                throw new InvalidOperationException("No modal session " + session);
            sessions.RemoveAt(index);
        }

        public void BeginSheet(NSWindow sheet, NSWindow docWindow)
        {
            if (docWindow.AttachedSheet != null)
                throw new InvalidOperationException("The window already has a sheet");
            docWindow.AttachedSheet = sheet;
            sheet.SheetParent = docWindow;
            sheet.IsVisible = true;
        }

        public void EndSheet(NSWindow sheet)
        {
            if (sheet.SheetParent == null)
                throw new InvalidOperationException("The window is not a sheet");
            sheet.SheetParent.AttachedSheet = null;
            sheet.SheetParent = null;
        }
    }

    /// <summary>
    /// Records each URL it is asked to open instead of starting a browser.
    /// </summary>
    public class NSWorkspace : NSObject
    {
        readonly List<string> opened = new List<string>();

        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public string[] OpenedUrls
        {
            get
            {
                lock (opened)
                    return opened.ToArray();
            }
        }

        public bool OpenUrl(NSUrl url)
        {
            lock (opened)
                opened.Add(url.AbsoluteString);
            return true;
        }
    }
}
