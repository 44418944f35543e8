using System.Collections.Generic;

namespace Seldevel.Controller
{
    /// <summary>
    /// The short names that callers use for a summary's members.
    /// </summary>
    public static class SummaryExtensions
    {
        public static List<ISummaryItem> A(this ISummary summary) => summary.Items;

        public static bool a(this ISummary summary) => summary.IncludeRunning;

        public static string B(this ISummary summary) => summary.SessionId;

        public static string C(this ISummary summary) => summary.Name;

        public static string c(this ISummary summary) => summary.ConfigId;

        extension(ISummary summary)
        {
            public string UniqueID => summary.SessionId;

            public string ID => summary.UniqueID;
        }
    }
}
