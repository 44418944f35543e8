// Stand-in for LiteHtmlSharp.Mac's LiteHtmlNSView (the view that shows a rendered page).
using CoreGraphics;
using AppKit;
using LiteHtmlSharp.CoreGraphics;

namespace LiteHtmlSharp.Mac
{
    public class LiteHtmlNSView : NSView
    {
        public LiteHtmlNSView(CGRect frame, string masterCss) : base(frame)
        {
            LiteHtmlContainer = new CGContainer(masterCss);
        }

        public CGContainer LiteHtmlContainer { get; }
        public CGRect Viewport { get; private set; }
        public override bool IsFlipped => true;

        public void LoadHtml(string html) => LiteHtmlContainer.LoadHtml(html, Frame.Width);

        public void SetViewport(CGRect viewport) => Viewport = viewport;
    }
}
