using System;
using StringStore;

namespace SelfHostedWebAPI.Services
{
    public static class GuidFormatter
    {
        /// <summary>
        /// A new session's id: the GUID's 32 digits.
        /// </summary>
        public static string Format(Guid guid)
        {
            return guid.ToString("N");
        }
    }

    public static class CombinedSummary
    {
        /// <summary>
        /// The prefix of a summary's web id, the same that the summary list gives.
        /// </summary>
        public static string ExtraSummaryFlag => StringTable.GetString27();
    }
}
