/*
 * Describes a stored session for the session list: a read-only interface and a settable class that
 * implements it. SessionStore.GetSessions builds these from its Sessions rows, then adds the two
 * counts.
 */
using System;

namespace Seldevel.Persistence
{
    /// <summary>
    /// A stored session as the session list shows it. Times are UTC; EndTime is the last sample's.
    /// </summary>
    public interface ISessionSnapshot
    {
        string SessionID { get; }

        string TargetName { get; }

        string TargetAddress { get; }

        string Description { get; }

        string ConfigID { get; }

        DateTime StartTime { get; }

        DateTime EndTime { get; }

        bool IsRunning { get; }

        /// <summary>
        /// Counts every stored sample row of the session across all its hosts, lost samples
        /// included.
        /// </summary>
        long SampleCount { get; }

        int HostCount { get; }

        TimeSpan TraceInterval { get; }

        SessionPersistenceMode PersistenceMode { get; }

        string SentinelID { get; }

        long SquadID { get; }
    }

    /// <summary>
    /// SessionStore fills this from one session row, sets SampleCount and HostCount with separate
    /// queries, and always sets PersistenceMode to PersistLocally.
    /// </summary>
    public class SessionSnapshot : ISessionSnapshot
    {
        public string SessionID { get; set; }

        public string TargetName { get; set; }

        public string TargetAddress { get; set; }

        public string Description { get; set; }

        public string ConfigID { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool IsRunning { get; set; }

        public long SampleCount { get; set; }

        public int HostCount { get; set; }

        public TimeSpan TraceInterval { get; set; }

        public SessionPersistenceMode PersistenceMode { get; set; }

        public string SentinelID { get; set; }

        public long SquadID { get; set; }
    }
}
