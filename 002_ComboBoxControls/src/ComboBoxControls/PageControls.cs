using System;
using AppKit;
using CoreGraphics;
using LiteHtmlSharp;

namespace ComboBoxControls
{
    /// <summary>
    /// A native control shown for a page element: its view, and the handlers told when it takes
    /// or loses the focus.
    /// </summary>
    public interface IPageControl
    {
        NSControl GetView();
        void AddFocusedHandler(Action<IPageControl> focused);
        void AddBlurredHandler(Action<IPageControl> blurred);
    }

    /// <summary>
    /// A control whose text takes the page's font and colour.
    /// </summary>
    public interface IStyledPageControl
    {
        NSFont Font { get; set; }
        void SetColor(web_color color);
    }

    /// <summary>
    /// Places a page control's view and sets its state.
    /// </summary>
    public static class PageControlHelper
    {
        public static void SetPosition(IPageControl control, float x, float y)
        {
            var view = control.GetView();
            view.Frame = new CGRect(x, y, view.Frame.Width, view.Frame.Height);
        }

        public static void SetSize(IPageControl control, float width, float height)
        {
            var view = control.GetView();
            view.Frame = new CGRect(view.Frame.X, view.Frame.Y, width, height);
        }

        /// <summary>
        /// Sets the height and leaves the control's own width.
        /// </summary>
        public static void SetHeight(IPageControl control, float height)
        {
            var view = control.GetView();
            view.Frame = new CGRect(view.Frame.X, view.Frame.Y, view.Frame.Width, height);
        }

        public static void SetEnabled(IPageControl control, bool enabled) => control.GetView().Enabled = enabled;

        public static void SetToolTip(IPageControl control, string toolTip) => control.GetView().ToolTip = toolTip;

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
