/*
 * Turns an engine session snapshot into a settable object for the sessions list. The copying
 * constructor reads each snapshot member once, while the empty one leaves every property at its
 * default for code that fills them itself.
 */
using System;
using Seldevel.Persistence;

namespace SharedWebAPI.Models {
    /// <summary>
    /// A stored session as the sessions list shows it.
    /// </summary>
    public class WebSessionSnapshot {
        /// <summary>
        /// Leaves strings null and times at DateTime.MinValue until something assigns them.
        /// </summary>
        public WebSessionSnapshot() {
        }

        public WebSessionSnapshot(ISessionSnapshot snapshot) {
            SessionID = snapshot.SessionID;
            TargetName = snapshot.TargetName;
            TargetAddress = snapshot.TargetAddress;
            Description = snapshot.Description;
            ConfigID = snapshot.ConfigID;
            StartTime = snapshot.StartTime;
            EndTime = snapshot.EndTime;
            IsRunning = snapshot.IsRunning;
            SampleCount = snapshot.SampleCount;
            HostCount = snapshot.HostCount;
            // The TimeSpan becomes total seconds as a double, so a 90-second interval and a
            // 1.5-minute one both give 90, and 500 ms gives 0.5.
            TraceIntervalSeconds = snapshot.TraceInterval.TotalSeconds;
            PersistenceMode = snapshot.PersistenceMode;
            SentinelID = snapshot.SentinelID;
        }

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
        public double TraceIntervalSeconds { get; set; }
        public SessionPersistenceMode PersistenceMode { get; set; }
        public string SentinelID { get; set; }
    }
}
