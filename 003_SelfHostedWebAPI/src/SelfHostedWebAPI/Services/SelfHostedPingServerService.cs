/*
 * Wraps the engine's PingServer for the web API. The server is created lazily in the data folder,
 * traces and summaries are made through it, and engine events are forwarded to the hub's clients
 * through the broadcaster. Every engine call goes through Server or GetPingServer, which run
 * SetupServerConnection first, so the server and the all-targets summary exist before use. Each
 * collector's events are wired once, tracked in _watchedCollectors under _lock. Summaries are
 * wired by Watch when they are created. Up to 20 recently traced targets are kept in memory, most
 * recent first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Persistence;
using Seldevel.Settings;
using ScreenService;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using StringStore;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// The program's service over the trace engine: it creates the engine's server in the data
    /// folder, keeps the summary of every running trace, and tells the hub's clients what the
    /// engine does.
    /// </summary>
    public partial class SelfHostedPingServerService : IPingServerService, IDisposable
    {
        public const string AllTargetsSummaryName = "All targets";
        /// <summary>
        /// Cap for _traceHistory. When an add would make 21 entries, AddToHistory drops the last
        /// one.
        /// </summary>
        const int TraceHistoryLength = 20;

        readonly WebServerSettingsProvider _settingsProvider;
        readonly SelfHostedEventBroadcastingService _broadcaster;
        readonly ISettingStorage _settingStorage;
        readonly ILogger<SelfHostedPingServerService> _logger;
        /// <summary>
        /// Guarded by locking the list itself, not _lock.
        /// </summary>
        readonly List<string> _traceHistory = new List<string>();
        /// <summary>
        /// Ids of collectors whose TraceHop and TargetHostChanged events are already subscribed.
        /// This keeps a second Started notice from adding duplicate handlers.
        /// </summary>
        readonly HashSet<string> _watchedCollectors = new HashSet<string>();
        /// <summary>
        /// Guards the one-time creation of _pingServer and _allTargets, and every change to
        /// _watchedCollectors.
        /// </summary>
        readonly object _lock = new object();
        PingServer _pingServer;
        /// <summary>
        /// The summary created with the include-running flag set; DeleteSummary refuses to close
        /// it.
        /// </summary>
        ISummary _allTargets;

        public SelfHostedPingServerService(WebServerSettingsProvider settingsProvider, SelfHostedEventBroadcastingService broadcaster, ISettingStorage settingStorage, ILogger<SelfHostedPingServerService> logger)
        {
            _settingsProvider = settingsProvider;
            _broadcaster = broadcaster;
            _settingStorage = settingStorage;
            _logger = logger;
        }

        public bool UseLocalPingEngine { get; set; } = true;

        /// <summary>
        /// Read on each access, so the server is created in whatever folder the settings hold at
        /// the first setup.
        /// </summary>
        string DataFolder => _settingsProvider.Settings.DataFolder;

        /// <summary>
        /// Creates the engine's server in the data folder and the summary of all running traces.
        /// </summary>
        public void SetupServerConnection()
        {
            // The null check and the creation share one lock, so concurrent first calls create a
            // single server and a single all-targets summary.
            lock (_lock)
            {
                if (_pingServer != null)
                    return;
                _pingServer = new PingServer(DataFolder);
                // Only a non-empty stored default config id overrides the engine's default.
                // Missing server settings count as none.
                var defaultConfigId = _settingStorage.GetServerSettings()?.DefaultConfigID;
                if (!string.IsNullOrEmpty(defaultConfigId))
                    _pingServer.DefaultConfigID = defaultConfigId;
                // Engine status events reach OnCollectionStatus, which wires each new collector's
                // broadcasts.
                _pingServer.CollectionStatusEvent += OnCollectionStatus;
                // The true flag makes this summary include running traces. SummaryDetails
                // therefore reports it as the all-targets summary and as not deletable.
                _allTargets = _pingServer.CreateSummary(AllTargetsSummaryName, true);
                Watch(_allTargets);
            }
        }

        public IPingServer GetPingServer()
        {
            SetupServerConnection();
            return _pingServer;
        }

        /// <summary>
        /// All engine access in this class reads through this property, so the first call of any
        /// kind sets up the server.
        /// </summary>
        PingServer Server
        {
            get
            {
                SetupServerConnection();
                return _pingServer;
            }
        }

        public void OnThreadException(Exception ex)
        {
            _logger.LogError(ex, "Engine thread failed");
        }

        public void Dispose()
        {
            // If no call ever set up the server, there is nothing to dispose.
            _pingServer?.Dispose();
        }

        #region Events to the hub's clients

        /// <summary>
        /// Receives engine events and also the Started notices this class raises itself after
        /// creating or loading a trace. A Closed notice removes the id from the watch set, so a
        /// collector with the same id later would be wired again.
        /// </summary>
        void OnCollectionStatus(ICollectorStatusEventArgs e)
        {
            if (e.Action == CollectorAction.Closed)
            {
                lock (_lock)
                    _watchedCollectors.Remove(e.CollectorID);
                return;
            }
            // Reads the field directly. Every caller reaches this point only after setup has
            // created the server. An unknown id is ignored.
            var collector = _pingServer.GetCollectorByID(e.CollectorID);
            if (collector == null)
                return;
            lock (_lock)
            {
                // HashSet.Add returns false for an id already present, so repeated Started notices
                // for the same collector stop here.
                if (!_watchedCollectors.Add(e.CollectorID))
                    return;
            }
            // Handlers are attached outside the lock. Each broadcast takes the collector id from
            // the event's own arguments.
            collector.TraceHop += args => _broadcaster.Coll_TraceHopEvent(new SessionIdHolder(args.CollectorID), args.Time);
            collector.TargetHostChanged += args => _broadcaster.SignalRouteChanged(new SessionIdHolder(args.CollectorID));
        }

        void Watch(ISummary summary)
        {
            // The web id is computed once and captured, so all three handlers broadcast under the
            // same id.
            var webId = WebSummaryId(summary.SessionId);
            summary.TraceHop += (sessionId, args) => _broadcaster.Summary_TraceHopEvent(webId, args.CollectorID, args.Time);
            summary.ItemsChanged += change => _broadcaster.SummaryChanged(webId);
            summary.NameChanged += (sessionId, name) => _broadcaster.SummaryChanged(webId);
        }

        /// <summary>
        /// A summary's web id: the summary prefix and its encoded unique id.
        /// </summary>
        public static string WebSummaryId(string uniqueId)
        {
            // Prefix plus encoded id. GetCollectorBySessionID and GetSummary reverse this by
            // stripping the same prefix and decoding the rest.
            return StringTable.GetString27() + IdCodec.Encode(uniqueId);
        }

        #endregion

        #region Traces

        public async Task<string> CreateNewTraceAsync(string targetInfoNormalizedTarget, IPAddress targetIp, string targetInfoHostname, string configId, TimeSpan traceIntervalTimeSpan, string newSessionID, bool autoStart)
        {
            // A null or empty configId falls back to the engine's default configuration.
            var collector = await Server.CreateCollectorAsync(targetInfoNormalizedTarget, targetIp, string.IsNullOrEmpty(configId) ? Server.GetDefaultConfigID() : configId, traceIntervalTimeSpan, newSessionID, autoStart);
            // Raised here so the new collector's events are wired at once. The duplicate check
            // makes any later engine Started notice for it harmless.
            OnCollectionStatus(new CollectorStatusEventArgs { Action = CollectorAction.Started, CollectorID = collector.CollectorID, Status = collector.GetStatus() });
            // The history keeps the entered host name when there is one, and otherwise the
            // normalized target.
            AddToHistory(targetInfoHostname ?? targetInfoNormalizedTarget);
            return collector.CollectorID;
        }

        void AddToHistory(string target)
        {
            lock (_traceHistory)
            {
                // Removing first moves a repeated target to the front instead of listing it twice:
                // with history [b, a], adding a gives [a, b].
                _traceHistory.Remove(target);
                _traceHistory.Insert(0, target);
                // Each call adds exactly one item, so removing at most one keeps the count at 20
                // or fewer.
                if (_traceHistory.Count > TraceHistoryLength)
                    _traceHistory.RemoveAt(_traceHistory.Count - 1);
            }
        }

        /// <summary>
        /// The targets traced since the start, the latest first.
        /// </summary>
        public string[] GetTraceHistory()
        {
            // Returns a copy, so callers can read it while new traces are added.
            lock (_traceHistory)
                return _traceHistory.ToArray();
        }

        public ICollector GetCollectorByID(string collectorID)
        {
            // A null or empty id gives null without setting up the server.
            return string.IsNullOrEmpty(collectorID) ? null : Server.GetCollectorByID(collectorID);
        }

        public Task<ICollector> GetCollectorByIDAsync(string collectorId)
        {
            return Task.FromResult(GetCollectorByID(collectorId));
        }

        /// <summary>
        /// The collector of a session; for a summary's web id, the first open collector of the
        /// summary. Null when there is none.
        /// </summary>
        public Task<ICollector> GetCollectorBySessionID(string sessionID)
        {
            if (string.IsNullOrEmpty(sessionID))
                return Task.FromResult<ICollector>(null);
            // First treats the id as an engine session id.
            var collector = GetCollectorByID(Server.GetCollectorIDBySessionID(sessionID));
            // Only when that finds nothing, and the id starts with the summary prefix (ignoring
            // case), is the rest decoded as a summary's unique id.
            if (collector == null && sessionID.StartsWith(StringTable.GetString27(), StringComparison.OrdinalIgnoreCase))
            {
                var summary = FindSummaryByUniqueID(IdCodec.Decode(sessionID.Substring(StringTable.GetString27().Length)));
                // Walks the summary's items in order and keeps the first collector that is still
                // open. A summary with no open collector gives null.
                collector = summary?.Items.Select(item => GetCollectorByID(item.CollectorID)).FirstOrDefault(c => c != null);
            }
            return Task.FromResult(collector);
        }

        public string GetSessionIDFromCollectorID(string CollectorID)
        {
            // Null when the collector id is empty or unknown.
            return GetCollectorByID(CollectorID)?.UniqueSessionID;
        }

        public string GetDefaultConfigID()
        {
            return Server.GetDefaultConfigID();
        }

        public Task<string> GetSharePageForCollector(string webId)
        {
            // Always throws NotFoundException; this service offers no share page.
            throw new NotFoundException("No share page for " + webId);
        }

        #endregion

        #region Summaries

        public ISummary CreateNewSummary(string name = "")
        {
            var summary = Server.CreateSummary(name);
            // Wired before the list-changed broadcast, so the new summary's events are forwarded
            // from the moment clients learn of it.
            Watch(summary);
            _broadcaster.SummaryListChanged();
            return summary;
        }

        /// <summary>
        /// The engine keeps a summary from its creation on; this tells the clients of it.
        /// </summary>
        public void PersistSummary(ISummary summary)
        {
            // Only a broadcast; nothing is stored here.
            _broadcaster.SummaryChanged(WebSummaryId(summary.SessionId));
        }

        public ISummary FindSummaryByUniqueID(string actualSummaryId)
        {
            return string.IsNullOrEmpty(actualSummaryId) ? null : Server.GetSummary(actualSummaryId);
        }

        public List<ISummaryDetails> GetAllSummaryDetails()
        {
            // Each engine summary is wrapped for the list view, including the all-targets one.
            return Server.GetSummaries().Select(s => (ISummaryDetails)new SummaryDetails(s)).ToList();
        }

        public List<ISummaryDetails> updateSummaryEvents()
        {
            return GetAllSummaryDetails();
        }

        /// <summary>
        /// Finds a summary by its web id or its unique id.
        /// </summary>
        public Task<SummaryInfo> GetSummary(string summaryID)
        {
            // Tries the raw unique id first. If nothing matches and the id carries the summary
            // prefix, the decoded remainder is tried, so both raw ids and WebSummaryId forms work.
            var summary = FindSummaryByUniqueID(summaryID);
            if (summary == null && summaryID != null && summaryID.StartsWith(StringTable.GetString27(), StringComparison.OrdinalIgnoreCase))
                summary = FindSummaryByUniqueID(IdCodec.Decode(summaryID.Substring(StringTable.GetString27().Length)));
            return Task.FromResult(summary == null ? null : new SummaryInfo(summary));
        }

        public void RenameSummary(string uniqueID, string newName)
        {
            // A false return from the engine means no such summary. Clients are told only after a
            // successful rename.
            if (!Server.RenameSummary(uniqueID, newName))
                throw new NotFoundException("No summary " + uniqueID);
            SvmOnSummaryRenamed(uniqueID, newName);
        }

        public void SvmOnSummaryRenamed(string summaryuniqueid, string newname)
        {
            _broadcaster.SummaryChanged(WebSummaryId(summaryuniqueid));
        }

        /// <summary>
        /// Closes the summary; the summary of all running traces stays.
        /// </summary>
        public void DeleteSummary(string uniqueID)
        {
            // Checked before the engine call, so this method never closes the all-targets summary.
            if (_allTargets != null && uniqueID == _allTargets.SessionId)
                throw new InvalidOperationException("The summary of all targets can't be closed");
            if (!Server.CloseSummary(uniqueID))
                throw new NotFoundException("No summary " + uniqueID);
            _broadcaster.SummaryListChanged();
        }

        /// <summary>
        /// Adds the sessions (web ids, separated by spaces) to the summary.
        /// </summary>
        public async Task AddTarget(string summaryId, string sessionIds)
        {
            // A missing summary throws NotFoundException before any session is handled.
            var summary = (await GetSummary(ID.CheckForValidID(summaryId).ID)) ?? throw new NotFoundException("No summary " + summaryId);
            // Empty entries are skipped, so "a  b" adds two sessions. An unknown session throws
            // partway through, and the sessions before it stay added.
            foreach (var sessionId in sessionIds.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var holder = SessionIdHolder.FromSessionWebId(sessionId);
                var collector = await GetCollectorBySessionID(holder.CollectorId) ?? throw new TargetNotFoundException(sessionId);
                // A web id without a host number adds the collector's target host.
                await summary.AddHost(collector.CollectorID, holder.HostNumber ?? collector.TargetHost.HostID);
            }
        }

        public async Task<string[]> GetSummaryIdsForCollector(string collectorId, int hostId)
        {
            // Keeps summaries holding that exact collector and host pair and returns their web
            // ids.
            return Server.GetSummaries()
                .Where(s => s.Items.Any(item => item.CollectorID == collectorId && item.HostID == hostId))
                .Select(s => WebSummaryId(s.SessionId))
                .ToArray();
        }

        #endregion

        #region Stored sessions

        public async Task<ISessionSnapshot[]> GetAllStoredSessions()
        {
            return Server.GetStoredSessions();
        }

        public async Task<long> GetSampleCountForSession(string sessionId)
        {
            // The web id's host part is ignored; the count is for the session as a whole.
            return Server.GetSampleCount(SessionIdHolder.FromSessionWebId(sessionId).CollectorId);
        }

        public async Task<string> LoadSession(string id)
        {
            var collectorId = Server.LoadSession(SessionIdHolder.FromSessionWebId(id).CollectorId);
            // A loaded session is announced as Started with Paused status, so its events are wired
            // the same way as a new trace's.
            OnCollectionStatus(new CollectorStatusEventArgs { Action = CollectorAction.Started, CollectorID = collectorId, Status = CollectorStatus.Paused });
            return collectorId;
        }

        public async Task<string> DeleteSessionAsync(string id)
        {
            var sessionId = SessionIdHolder.FromSessionWebId(id).CollectorId;
            // A false return from the engine becomes TargetNotFoundException. On success, the
            // session id without any host number is returned.
            if (!Server.DeleteSession(sessionId))
                throw new TargetNotFoundException("No stored session " + id);
            return sessionId;
        }

        #endregion

        #region Configurations and display

        public IBaseConfiguration[] GetConfigurations()
        {
            return _settingStorage.GetServerConfigurations();
        }

        public ClientSettings GetClientSettings()
        {
            return _settingStorage.GetClientSettings();
        }

        public ServerSettings GetServerSettings()
        {
            return _settingStorage.GetServerSettings();
        }

        /// <summary>
        /// The display settings of the configuration; the default configuration's when the id is
        /// unknown.
        /// </summary>
        public DisplaySettings GetCurrentDisplaySettings(string configId)
        {
            // An empty id uses the default configuration. An id with no stored client
            // configuration also falls back to the default configuration's settings.
            var config = _settingStorage.GetClientConfiguration(string.IsNullOrEmpty(configId) ? GetDefaultConfigID() : configId)
                ?? _settingStorage.GetClientConfiguration(GetDefaultConfigID());
            return config.DisplaySettings;
        }

        /// <summary>
        /// This server traces on its own machine; it is no cloud-connected server.
        /// </summary>
        public bool IsMagnetoEnabled()
        {
            return false;
        }

        /// <summary>
        /// The per-hop statistics the engine computes, in the order of the grid's columns.
        /// </summary>
        public StatDefinitions GetStatDefs()
        {
            var defs = new StatDefinitions();
            // Each name also serves as its title.
            foreach (var name in new[] { "Hop", "Count", "Lost", "PL%", "Min", "Avg", "Max", "Cur", "Jitter", "StDev" })
                defs.Add(new StatDefinition { Name = name, Title = name });
            return defs;
        }

        public ColumnDefinitionList GetTargetColDefs(string target = null)
        {
            // The target and summary column lists share the same statistics and differ only in
            // this flag.
            return ColumnDefinitionList.For(GetStatDefs(), false);
        }

        public ColumnDefinitionList GetSummaryColDefs(string summary)
        {
            return ColumnDefinitionList.For(GetStatDefs(), true);
        }

        #endregion

        #region Licence

        /// <summary>
        /// The licence server always refuses, so the program runs unlicensed.
        /// </summary>
        public ILicense GetLicense()
        {
            // Every call returns the same shared instance.
            return UnlicensedLicense.Instance;
        }

        public ILicenseService GetLicenseService()
        {
            // A new service object is made on every call.
            return new RefusingLicenseService();
        }

        #endregion
    }
}
