using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Requests;
using Seldevel.Common;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Seldevel.Controller
{
    /// <summary>
    /// The trace engine: creates, finds and closes collectors and summaries, and keeps the stored
    /// sessions. A collector's ID is its session's ID.
    /// </summary>
    public interface IPingServer : IDisposable
    {
        event CollectorStatusEventDelegate CollectionStatusEvent;

        string DataFolder { get; }

        string DefaultConfigID { get; set; }

        string GetDefaultConfigID();

        /// <summary>
        /// Has the shape of Alerting.SessionFactory. A null address resolves target; startTime is
        /// in UTC ticks (0 for now); a null sessionId gets a new one. The collector starts tracing.
        /// </summary>
        SessionHandle CreateCollector(string target, IPAddress address, string hostName, string configId, TimeSpan interval, string description, long startTime, CollectorMode mode, string sessionId, string sentinelId, long squadId, bool persist);

        Task<ICollector> CreateCollectorAsync(string target, IPAddress address, string configId, TimeSpan interval, string sessionId, bool autoStart, bool persist = true);

        string[] GetRunningCollectorsIDs();

        ICollector[] GetCollectors();

        ICollector GetCollectorByID(string collectorID);

        Task<ICollector> GetCollectorByIDAsync(string collectorID);

        string GetCollectorIDBySessionID(string sessionID);

        ISummary CreateSummary(string name, bool includeRunning = false);

        ISummary[] GetSummaries();

        ISummary GetSummary(string uniqueID);

        bool RenameSummary(string uniqueID, string name);

        bool CloseSummary(string uniqueID);

        ISessionSnapshot[] GetStoredSessions();

        long GetSampleCount(string sessionID);

        /// <summary>
        /// Opens a stored session as a paused collector and returns its ID.
        /// </summary>
        string LoadSession(string sessionID);

        bool DeleteSession(string sessionID);

        /// <summary>
        /// The session file of a collector's samples from begin to end (MinValue and default mean
        /// unbounded), keeping the latest maxSamples rounds when maxSamples is above zero.
        /// </summary>
        Task<byte[]> SavePP2(string collectorID, DateTime begin, DateTime end, int maxSamples, LicenseStatusMode licenseMode);

        /// <summary>
        /// Reads a session file back as a new collector and returns its ID.
        /// </summary>
        string LoadPP2(byte[] data, string description, long squadId, bool autoStart, string sessionID, string sentinelID, bool persist);
    }

    public interface ICollector
    {
        event CollectorStatusEventDelegate StatusChanged;

        event TargetHostChangedDelegate TargetHostChanged;

        event ConfigurationChangedDelegate ConfigurationChanged;

        event TraceIntervalChangedDelegate TraceIntervalChanged;

        /// <summary>
        /// Raised once per finished round with the target's sample.
        /// </summary>
        event TraceEventDelegate TraceHop;

        string CollectorID { get; }

        string SessionID { get; }

        string UniqueSessionID { get; }

        string TargetName { get; }

        string Description { get; }

        DateTime StartTime { get; }

        IHost TargetHost { get; }

        bool IsLive { get; }

        CollectorMode Mode { get; }

        string ConfigID { get; }

        /// <summary>
        /// The unique IDs of the server's summaries that track a host of this collector.
        /// </summary>
        string[] DBSummaryIDs { get; }

        /// <summary>
        /// The ID of the agent that runs the session, null for a local one.
        /// </summary>
        string SentinelID { get; }

        /// <summary>
        /// The squad (agent) number of the session, 0 for a local one.
        /// </summary>
        long SquadID { get; }

        /// <summary>
        /// True when only the final hop is traced.
        /// </summary>
        bool IsFinalHopOnly();

        string GetOriginalTargetWithAlias();

        IHost GetHost(int hostID);

        IHost[] GetHosts();

        IEnumerable<IHost> GetHosts(int hostID);

        IHost[] GetRoute();

        IHost GetHopHost(int hopNumber);

        IHostEvents GetHostEvents(int hostID);

        List<Sample> GetSamples(int hostID, DateTime start, DateTime end);

        long GetSampleCount();

        CollectorStatus GetStatus();

        void Start();

        void Pause();

        void Close(bool discardSession);

        void AdjustRoute(bool finalHopOnly, int? maxHops);

        void SetConfiguration(string configID);

        Task<string> GetConfigurationIDAsync();

        TimeSpan GetTraceInterval();

        Task<TimeSpan> GetTraceIntervalAsync();

        void SetTraceInterval(TimeSpan interval);

        Task SetPersistenceMode(SessionPersistenceMode mode);

        Task<SessionPersistenceMode> GetPersistenceModeAsync();

        void ReResolveDnsName(int hostID);

        void RenameHost(int hostID, string name);

        void SetCustomValue(int hostID, string key, string value);

        IDateTimeRange GetDataTemporals();

        IDataPointBuckets GetDataPointBuckets(int hostID, DateTime start, DateTime end, long periodTicks, bool includeJitter, bool includeEmpty);

        ITraceStats GetTraceStats(DateTime start, DateTime end, int[] hostIDs);

        ITraceStats GetTraceStatsByHostIDs(int[] hostIDs, DateTime start, DateTime end, string[] statNames);

        CommentRecord UpdateComment(CommentRecord comment, CommentAction action);

        IEnumerable<CommentRecord> GetComments();
    }

    public interface ISummary : IDisposable
    {
        event CollectorEventDelegate TraceHop;

        event HostNameResolutionDelegate HostNameResolved;

        event CollectorStatusEventDelegate CollectorStatusChanged;

        event TargetHostChangedDelegate TargetHostChanged;

        event ConfigurationChangedDelegate ConfigurationChanged;

        event TraceIntervalChangedDelegate TraceIntervalChanged;

        event SummaryItemsChangedDelegate ItemsChanged;

        event SummaryNameChangedDelegate NameChanged;

        string ContractID { get; set; }

        List<ISummaryItem> Items { get; set; }

        bool IncludeRunning { get; set; }

        string SessionId { get; set; }

        string Name { get; set; }

        string ConfigId { get; set; }

        void SetName(string value);

        void SetConfigID(string value);

        Task AddHost(string collectorID, int hostID);

        void TrackHost(ICollector collector, IHost host, int totalTargetAdded = 0);

        void RemoveHost(string collectorID, int hostID);

    }

    public interface ISummaryItem
    {
        string CollectorID { get; }

        int HostID { get; }

        ICollector Collector { get; }
    }
}
