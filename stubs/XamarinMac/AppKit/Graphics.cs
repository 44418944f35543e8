// Stand-in for Xamarin.Mac's AppKit colours, fonts and images: NSColor, NSFont, NSImage.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSColor : NSObject
    {
        public NSColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        public nfloat Red { get; }
        public nfloat Green { get; }
        public nfloat Blue { get; }
        public nfloat Alpha { get; }

        /// <summary>
        /// This stub returns fixed black, while in AppKit this system colour follows the current
        /// appearance.
        /// </summary>
        public static NSColor ControlText { get; } = new NSColor(0, 0, 0, 1);
        public static NSColor Text { get; } = new NSColor(0, 0, 0, 1);
        public static NSColor TextBackground { get; } = new NSColor(1, 1, 1, 1);

        public static NSColor FromRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);

        public NSColor ColorWithAlphaComponent(nfloat alpha) => new NSColor(Red, Green, Blue, alpha);
    }

    public class NSFont : NSObject
    {
        NSFont(string name, nfloat size)
        {
            FontName = name;
            PointSize = size;
        }

        public string FontName { get; }
        public nfloat PointSize { get; }

        /// <summary>
        /// This stub always returns a font, while Xamarin.Mac's FromFontName returns null when no
        /// font by that name is installed.
        /// </summary>
        public static NSFont FromFontName(string name, nfloat size) => new NSFont(name, size);
    }

    /// <summary>
    /// Reads its size from the PNG or GIF header of its data; other data gives an empty size.
    /// </summary>
    public class NSImage : NSObject
    {
        readonly byte[] data;

        public NSImage(NSData data)
        {
            this.data = data.ToArray();
            var d = this.data;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                Size = new CGSize(d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19], d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23]);
            else if (d.Length >= 10 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
                Size = new CGSize(d[6] | d[7] << 8, d[8] | d[9] << 8);
        }

        public CGSize Size { get; }

        public CGImage AsCGImage(ref CGRect proposedDestRect, NSObject context, NSObject hints)
        {
            return new CGImage((nint)(double)proposedDestRect.Width, (nint)(double)proposedDestRect.Height, data);
        }
    }
}
