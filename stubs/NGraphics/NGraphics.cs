// Stand-in for the NGraphics drawing library (not served by any registry): only the types that
// the program's files name.

namespace NGraphics
{
    public struct Size
    {
    }

    /// <summary>
    /// A canvas that draws into an image.
    /// </summary>
    public interface IImageCanvas
    {
    }
}
