// Stand-in for LiteHtmlSharp's Container, LiteHtmlSize and web_color (the renderer's managed side).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LiteHtmlSharp
{
    public struct LiteHtmlSize
    {
        public double Width;
        public double Height;

        public LiteHtmlSize(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }

    public struct web_color
    {
        public byte red;
        public byte green;
        public byte blue;
        public byte alpha;

        public web_color(byte red, byte green, byte blue, byte alpha)
        {
            this.red = red;
            this.green = green;
            this.blue = blue;
            this.alpha = alpha;
        }
    }

    /// <summary>
    /// Holds the callbacks its view sets. LoadHtml keeps the HTML, fetches its style sheets
    /// through ImportCssRequest and reports the document size it measures.
    /// </summary>
    public class Container
    {
        static readonly Regex styleLink = new Regex("<link\\b(?=[^>]*\\brel\\s*=\\s*[\"']?stylesheet)[^>]*\\bhref\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);
        static readonly Regex blockTag = new Regex("<(p|div|br|li|h[1-6]|tr|input|select|textarea|button)\\b", RegexOptions.IgnoreCase);

        public Container(string masterCss)
        {
            MasterCss = masterCss;
        }

        public string MasterCss { get; }
        public string BaseUrl { get; set; } = string.Empty;
        public string Html { get; private set; }
        public List<string> ImportedCss { get; } = new List<string>();

        public Func<string, string, string> ImportCssRequest { get; set; }

        public event Action<LiteHtmlSize> DocumentSizeKnown;
        public event Action<string> AnchorClicked;
        public event Action<string> RenderHtmlRequested;

        /// <summary>
        /// Asks the view that shows this container to render the HTML.
        /// </summary>
        public void RequestRender(string html) => RenderHtmlRequested?.Invoke(html);

        /// <summary>
        /// What the renderer calls when the user clicks a link.
        /// </summary>
        public void OnAnchorClick(string url) => AnchorClicked?.Invoke(url);

        public void LoadHtml(string html, double width)
        {
            Html = html;
            ImportedCss.Clear();
            foreach (Match link in styleLink.Matches(html))
                ImportedCss.Add(ImportCssRequest?.Invoke(link.Groups[1].Value, BaseUrl) ?? string.Empty);
            DocumentSizeKnown?.Invoke(new LiteHtmlSize(width, Measure(html)));
        }

        /// <summary>
        /// One line for each block and form element.
        /// </summary>
        protected virtual double Measure(string html) => Math.Max(1, blockTag.Matches(html).Count) * LineHeight;

        protected virtual double LineHeight => 20;
    }
}
