using System;
using System.IO;

namespace AppServices
{
    /// <summary>
    /// Where the application keeps its files.
    /// </summary>
    public static class PathProvider
    {
        /// <summary>
        /// The data folder: the application's folder in the user's application data, unless set.
        /// </summary>
        public static string DataFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppHost.AppName);
    }
}
