// Stand-in for the NGraphics drawing library (not served by any registry): only the types that
// the program's files name.

namespace NGraphics
{
    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    /// <summary>
    /// A canvas that draws into an image.
    /// </summary>
    public interface IImageCanvas
    {
    }
}
