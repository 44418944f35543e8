using System;

namespace c
{
    /// <summary>
    /// The id of a session as a session file names it: the session id, written bare. A() gives the
    /// id that the engine finds the collector by, B() the form the web client sends back.
    /// </summary>
    public class Pp2Summary
    {
        readonly string _SessionID;

        public Pp2Summary(string sessionID)
        {
            _SessionID = (sessionID ?? string.Empty).Trim();
        }

        public static Pp2Summary A(string webID)
        {
            return new Pp2Summary(webID);
        }

        public string A()
        {
            return _SessionID;
        }

        public string B()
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

        public static SummaryIdNormalizer A(string summaryID)
        {
            string id = (summaryID ?? string.Empty).Trim();
            return new SummaryIdNormalizer(Guid.TryParse(id, out Guid guid) ? guid.ToString("N") : id);
        }

        public string A()
        {
            return _ID;
        }

        public string a()
        {
            return A();
        }
    }
}
