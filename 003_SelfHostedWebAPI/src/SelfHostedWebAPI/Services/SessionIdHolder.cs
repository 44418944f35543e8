using System;
using StringStore;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// A session's web id: the session id, optionally followed by the separator and a host number
    /// ("session" or "session{separator}3").
    /// </summary>
    public class SessionIdHolder
    {
        public SessionIdHolder(string collectorId, int? hostNumber = null)
        {
            CollectorId = collectorId;
            HostNumber = hostNumber;
        }

        /// <summary>
        /// The session id the engine finds the collector by.
        /// </summary>
        public string CollectorId { get; }

        public int? HostNumber { get; }

        public static SessionIdHolder FromSessionWebId(string webId)
        {
            var parts = (webId ?? string.Empty).Split(new[] { StringTable.GetString43() }, StringSplitOptions.RemoveEmptyEntries);
            int? host = null;
            if (parts.Length > 1 && int.TryParse(parts[1], out var number))
                host = number;
            return new SessionIdHolder(parts.Length > 0 ? parts[0] : string.Empty, host);
        }

        /// <summary>
        /// The group whose clients hear of the session's new samples (the trace hop broadcast).
        /// </summary>
        public string GetGroupId()
        {
            return CollectorId;
        }

        public string ToSessionWebId()
        {
            return HostNumber.HasValue ? CollectorId + StringTable.GetString43() + HostNumber.Value : CollectorId;
        }
    }
}
