using System.IO;

namespace d
{
    /// <summary>
    /// Gives a page's resources (style sheets, scripts, images) from a folder.
    /// </summary>
    public class gi
    {
        readonly string folder;

        public gi(string folder)
        {
            this.folder = folder;
        }

        public Stream B(string path) => File.OpenRead(Locate(path));

        public string a(string path) => File.ReadAllText(Locate(path));

        string Locate(string path) => Path.Combine(folder, path.TrimStart('/'));
    }
}
