using System;
using System.IO;
using f;

namespace G
{
    /// <summary>
    /// Where the application keeps its files.
    /// </summary>
    public static class PathProvider
    {
        /// <summary>
        /// The data folder: the application's folder in the user's application data, unless set.
        /// </summary>
        public static string d { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppHost.a);
    }
}
