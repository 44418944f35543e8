using System;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// The id of a session as a session file names it: the session id, written bare.
    /// GetSessionID() gives the id that the engine finds the collector by, GetWebID() the form the
    /// web client sends back.
    /// </summary>
    public class Pp2Summary
    {
        readonly string _SessionID;

        public Pp2Summary(string sessionID)
        {
            _SessionID = (sessionID ?? string.Empty).Trim();
        }

        public static Pp2Summary FromWebID(string webID)
        {
            return new Pp2Summary(webID);
        }

        public string GetSessionID()
        {
            return _SessionID;
        }

        public string GetWebID()
        {
            return _SessionID;
        }
    }

    /// <summary>
    /// A summary id as the client sent it, in the engine's form: a GUID in any of its written forms
    /// becomes 32 hex digits; any other id is only trimmed.
    /// </summary>
    public class SummaryIdNormalizer
    {
        readonly string _ID;

        SummaryIdNormalizer(string id)
        {
            _ID = id;
        }

        public static SummaryIdNormalizer Normalize(string summaryID)
        {
            string id = (summaryID ?? string.Empty).Trim();
            return new SummaryIdNormalizer(Guid.TryParse(id, out Guid guid) ? guid.ToString("N") : id);
        }

        public string GetSummaryID()
        {
            return _ID;
        }
    }
}
