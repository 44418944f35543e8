using Seldevel.Controller;
using Seldevel.Model;

namespace Requests
{
    /// <summary>
    /// One host of one collector that a summary tracks.
    /// </summary>
    public class SummaryItem : ISummaryItem
    {
        public string CollectorID { get; set; }

        public int HostID { get; set; }

        public ICollector Collector { get; set; }

        public IHostEvents HostEvents { get; set; }

        public int TotalTargetAdded { get; private set; }

        public void SetTotalTargetAdded(int value)
        {
            TotalTargetAdded = value;
        }
    }

    public enum SummaryChangeType
    {
        HostAdded,
        HostRemoved,
        CollectorPaused,
        CollectorStarted
    }

    /// <summary>
    /// A change of a summary's items, with the session ID of the summary that raised it.
    /// </summary>
    public class DataChange
    {
        public SummaryChangeType Change { get; set; }

        public string CollectorID { get; set; }

        public int HostID { get; set; }

        public string RequestSessionID { get; private set; }

        public void SetRequestSessionID(string sessionID)
        {
            RequestSessionID = sessionID;
        }
    }

    /// <summary>
    /// The engine's collector: ShouldPerformPersist() tells whether its session is kept, so that it needs
    /// the entire data aggregated.
    /// </summary>
    public abstract class SessionHandle
    {
        public abstract bool ShouldPerformPersist();
    }
}
