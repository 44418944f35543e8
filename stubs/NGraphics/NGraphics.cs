// Stand-in for NGraphics (a drawing library no registry serves): only the two types that the
// program names, a drawing canvas and a size.
namespace NGraphics
{
    public interface IImageCanvas
    {
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }
}
