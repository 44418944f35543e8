using System.IO;

namespace Seldevel.ScriptedDOMPage
{
    /// <summary>
    /// Gives a page's resources (style sheets, scripts, images) from a folder.
    /// </summary>
    public class ResourceProvider
    {
        readonly string folder;

        public ResourceProvider(string folder)
        {
            this.folder = folder;
        }

        public Stream OpenStream(string path) => File.OpenRead(Locate(path));

        public string ReadText(string path) => File.ReadAllText(Locate(path));

        string Locate(string path) => Path.Combine(folder, path.TrimStart('/'));
    }
}
