/*
 * Saves each error report as a new text file that holds the capture time, the comment and the
 * exception's full text.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace AppServices
{
    /// <summary>
    /// Writes error reports into the reports folder of the data folder, one file each.
    /// </summary>
    public static class ErrorReporter
    {
        public static string Folder => Path.Combine(PathProvider.DataFolder, "Reports");

        public static async Task ReportAsync(ExceptionWrapper error, string comment)
        {
            Directory.CreateDirectory(Folder);
            var report = new StringBuilder()
                .AppendLine(error.Time.ToString("o"))
                .AppendLine(comment)
                .AppendLine(error.Exception?.ToString());
            // The second-resolution timestamp plus a GUID keeps two reports written in the same
            // second from overwriting each other.
            string file = Path.Combine(Folder, error.Time.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N") + ".txt");
            await File.WriteAllTextAsync(file, report.ToString());
        }
    }
}
