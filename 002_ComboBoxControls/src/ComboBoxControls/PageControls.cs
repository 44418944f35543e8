using System;
using AppKit;
using CoreGraphics;
using LiteHtmlSharp;

namespace h
{
    /// <summary>
    /// A native control shown for a page element: its view, and the handlers told when it takes
    /// (B) or loses (A) the focus.
    /// </summary>
    public interface gL
    {
        NSControl A();
        void B(Action<gL> focused);
        void A(Action<gL> blurred);
    }

    /// <summary>
    /// A control whose text takes the page's font and colour.
    /// </summary>
    public interface gl
    {
        NSFont Font { get; set; }
        void A(web_color color);
    }

    /// <summary>
    /// Places a page control's view and sets its state.
    /// </summary>
    public static class gk
    {
        public static void A(gL control, float x, float y)
        {
            var view = control.A();
            view.Frame = new CGRect(x, y, view.Frame.Width, view.Frame.Height);
        }

        public static void a(gL control, float width, float height)
        {
            var view = control.A();
            view.Frame = new CGRect(view.Frame.X, view.Frame.Y, width, height);
        }

        /// <summary>
        /// Sets the height and leaves the control's own width.
        /// </summary>
        public static void a(gL control, float height)
        {
            var view = control.A();
            view.Frame = new CGRect(view.Frame.X, view.Frame.Y, view.Frame.Width, height);
        }

        public static void A(gL control, bool enabled) => control.A().Enabled = enabled;

        public static void A(gL control, string toolTip) => control.A().ToolTip = toolTip;

        /// <summary>
        /// Fits the width to the control's text and keeps the height.
        /// </summary>
        internal static void FitWidth(NSControl view)
        {
            var height = view.Frame.Height;
            view.SizeToFit();
            view.Frame = new CGRect(view.Frame.X, view.Frame.Y, view.Frame.Width, height);
        }

        internal static NSColor Color(web_color color) => NSColor.FromRgba(color.red / 255.0, color.green / 255.0, color.blue / 255.0, color.alpha / 255.0);
    }
}
