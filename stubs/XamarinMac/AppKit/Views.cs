// Stand-in for Xamarin.Mac's AppKit views: NSResponder, NSView, NSClipView and NSScrollView.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    [Flags]
    public enum NSViewResizingMask
    {
        NotSizable = 0,
        WidthSizable = 2,
        HeightSizable = 16
    }

    public class NSResponder : NSObject
    {
        public virtual bool AcceptsFirstResponder() => false;
        public virtual bool BecomeFirstResponder() => true;
        public virtual bool ResignFirstResponder() => true;
        public virtual void CancelOperation(NSObject sender) { }
    }

    /// <summary>
    /// Keeps its frame, bounds origin and subviews; resizing passes the change to subviews that
    /// stretch, and frame and bounds changes are posted to the notification centre.
    /// </summary>
    public class NSView : NSResponder
    {
        public static readonly NSString FrameChangedNotification = new NSString("NSViewFrameDidChangeNotification");
        public static readonly NSString BoundsChangedNotification = new NSString("NSViewBoundsDidChangeNotification");

        readonly List<NSView> subviews = new List<NSView>();
        CGRect frame;
        CGPoint boundsOrigin;

        public NSView() { }

        public NSView(CGRect frame)
        {
            this.frame = frame;
        }

        public NSView Superview { get; private set; }
        internal NSWindow OwnWindow { get; set; }
        public NSWindow Window => OwnWindow ?? Superview?.Window;
        public NSView[] Subviews => subviews.ToArray();
        public NSViewResizingMask AutoresizingMask { get; set; }
        public bool PostsFrameChangedNotifications { get; set; } = true;
        public bool PostsBoundsChangedNotifications { get; set; }
        public nfloat AlphaValue { get; set; } = 1;
        public string ToolTip { get; set; }
        public virtual bool IsFlipped => false;

        public virtual CGRect Frame
        {
            get => frame;
            set
            {
                var oldSize = frame.Size;
                frame = value;
                if (oldSize.Width != value.Width || oldSize.Height != value.Height)
                    ResizeSubviewsWithOldSize(oldSize);
                if (PostsFrameChangedNotifications)
                    NSNotificationCenter.DefaultCenter.PostNotificationName(FrameChangedNotification, this);
            }
        }

        public CGRect Bounds
        {
            // Here the bounds size always equals the frame size and the setter keeps only the
            // origin; in AppKit the bounds size can differ from the frame, which scales drawing.
            get => new CGRect(boundsOrigin, frame.Size);
            set
            {
                boundsOrigin = value.Location;
                if (PostsBoundsChangedNotifications)
                    NSNotificationCenter.DefaultCenter.PostNotificationName(BoundsChangedNotification, this);
            }
        }

        public void SetFrameSize(CGSize size) => Frame = new CGRect(frame.Location, size);

        public void AddSubview(NSView view)
        {
            view.RemoveFromSuperview();
            subviews.Add(view);
            view.Superview = this;
        }

        public void RemoveFromSuperview()
        {
            Superview?.subviews.Remove(this);
            Superview = null;
        }

        public virtual void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            nfloat dw = frame.Width - oldSize.Width;
            nfloat dh = frame.Height - oldSize.Height;
            foreach (var view in subviews)
            {
                var f = view.Frame;
                // Only the width and height flags apply, each taking the whole size change; AppKit
                // also moves views by their margin flags and skips this when AutoresizesSubviews
                // is off.
                if (view.AutoresizingMask.HasFlag(NSViewResizingMask.WidthSizable))
                    f.Width += dw;
                if (view.AutoresizingMask.HasFlag(NSViewResizingMask.HeightSizable))
                    f.Height += dh;
                view.Frame = f;
            }
        }

        public virtual void Layout() { }
    }

    public class NSClipView : NSView
    {
    }

    /// <summary>
    /// Holds a clip view the size of the scroll view, and the document view inside it.
    /// </summary>
    public class NSScrollView : NSView
    {
        NSView documentView;

        public NSScrollView(CGRect frame)
        {
            AddSubview(ContentView);
            Frame = frame;
        }

        public NSClipView ContentView { get; } = new NSClipView();
        public CGSize ContentSize => ContentView.Frame.Size;
        public bool AutohidesScrollers { get; set; }
        public bool HasHorizontalScroller { get; set; }
        public bool HasVerticalScroller { get; set; }

        public NSView DocumentView
        {
            get => documentView;
            set
            {
                documentView?.RemoveFromSuperview();
                documentView = value;
                if (value != null)
                    ContentView.AddSubview(value);
            }
        }

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            ContentView.Frame = new CGRect(0, 0, Frame.Width, Frame.Height);
        }
    }
}
