using System;
using System.IO;
using System.Linq;

namespace App.Storage
{
    /// <summary>
    /// A folder's content read at one moment, under the watcher's name.
    /// </summary>
    public class FileSnapshot
    {
        public FileSnapshot(string name, byte[] content, bool partial)
        {
            Name = name;
            Content = content;
            Partial = partial;
        }

        public string Name { get; }

        public byte[] Content { get; }

        public bool Partial { get; }
    }

    public static class FileReader
    {
        /// <summary>
        /// Reads every file of the folder, in the ordinal order of their paths, into one array;
        /// recursive also reads the sub-folders.
        /// </summary>
        public static byte[] ReadFolder(string path, bool recursive)
        {
            SearchOption option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            using (MemoryStream stream = new MemoryStream())
            {
                foreach (string file in Directory.GetFiles(path, "*", option).OrderBy(f => f, StringComparer.Ordinal))
                {
                    byte[] bytes = File.ReadAllBytes(file);
                    stream.Write(bytes, 0, bytes.Length);
                }
                return stream.ToArray();
            }
        }
    }
}
