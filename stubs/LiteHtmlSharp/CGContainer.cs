// Stand-in for LiteHtmlSharp.CoreGraphics' CGContainer and ImageHolder (the renderer's drawing side).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CoreGraphics;

namespace LiteHtmlSharp.CoreGraphics
{
    public class ImageHolder
    {
        public CGImage Image { get; set; }
        public CGSize Size { get; set; }
    }

    /// <summary>
    /// Lines take the default font's height; images are loaded through LoadImageCallback and add
    /// their own height.
    /// </summary>
    public class CGContainer : Container
    {
        /// <summary>
        /// Finds images by pattern matching on the markup, not by parsing it as the real renderer
        /// does.
        /// </summary>
        static readonly Regex image = new Regex("<img\\b[^>]*\\bsrc\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);

        public CGContainer(string masterCss) : base(masterCss) { }

        public Func<string, ImageHolder> LoadImageCallback { get; set; }
        public int DefaultFontSize { get; set; } = 16;
        public string DefaultFontName { get; set; } = "Helvetica";
        public web_color DefaultFontColor { get; set; } = new web_color(0, 0, 0, 255);
        public Dictionary<string, ImageHolder> Images { get; } = new Dictionary<string, ImageHolder>();

        protected override double LineHeight => DefaultFontSize * 1.25;

        protected override double Measure(string html)
        {
            double height = base.Measure(html);
            foreach (Match match in image.Matches(html))
            {
                string src = match.Groups[1].Value;
                if (!Images.TryGetValue(src, out var holder) && LoadImageCallback != null)
                    Images[src] = holder = LoadImageCallback(src);
                if (holder != null)
                    height += holder.Size.Height;
            }
            return height;
        }
    }
}
