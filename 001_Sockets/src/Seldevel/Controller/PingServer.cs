/*
 * Keeps the open collectors and summaries in two case-insensitive maps keyed by ID, each guarded
 * by a lock on the map itself. Creating a collector resolves the target to an address, builds and
 * registers the collector, writes it to the SessionStore when kept, then resolves its name and can
 * start it. A Closed status passed to OnCollectorStatus drops that collector from the map.
 * Sessions that are not open are served from the store for counts, loading, export and deletion,
 * and LoadPP2 turns exported bytes into a new collector. Dispose closes collectors, then
 * summaries, then the store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Platform;
using Requests;
using Seldevel.Licensing;
using Seldevel.Persistence;
using Sockets;

namespace Seldevel.Controller
{
    /// <summary>
    /// The trace engine's server. Kept sessions live in a SQLite file of the data folder; probes go
    /// through the IProbeSender and names through the resolvers it is given (by default echo
    /// requests and System.Net.Dns).
    /// </summary>
    public class PingServer : IPingServer
    {
        /// <summary>
        /// Keys ignore case, so IDs that differ only in case name one collector; every read and
        /// write locks this dictionary.
        /// </summary>
        readonly Dictionary<string, Collector> _Collectors = new Dictionary<string, Collector>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Same rules as the collector map: case-insensitive keys, and every access locks this
        /// dictionary.
        /// </summary>
        readonly Dictionary<string, SessionSummary> _Summaries = new Dictionary<string, SessionSummary>(StringComparer.OrdinalIgnoreCase);

        public event CollectorStatusEventDelegate CollectionStatusEvent;

        /// <summary>
        /// Only dataFolder is required. The default DnsResolver is given the same AddressResolver
        /// instance, so both share one address lookup.
        /// </summary>
        public PingServer(string dataFolder, IProbeSender probeSender = null, IAddressResolver addressResolver = null, IResolver resolver = null)
        {
            DataFolder = dataFolder ?? throw new ArgumentNullException(nameof(dataFolder));
            // The store is opened from the data folder here, and Dispose releases it last.
            Store = new SessionStore(dataFolder);
            ProbeSender = probeSender ?? new PingProbeSender();
            AddressResolver = addressResolver ?? new DnsAddressResolver();
            Resolver = resolver ?? new DnsResolver(AddressResolver);
        }

        public string DataFolder { get; }

        public string DefaultConfigID { get; set; }

        internal SessionStore Store { get; }

        internal IProbeSender ProbeSender { get; }

        internal IAddressResolver AddressResolver { get; }

        internal IResolver Resolver { get; }

        public string GetDefaultConfigID()
        {
            return DefaultConfigID;
        }

        /// <summary>
        /// This public form always starts the collector, since it passes true for start.
        /// </summary>
        public SessionHandle CreateCollector(string target, IPAddress address, string hostName, string configId, TimeSpan interval, string description, long startTime, CollectorMode mode, string sessionId, string sentinelId, long squadId, bool persist)
        {
            return CreateCollector(target, address, hostName, configId, interval, description, startTime, mode, sessionId, sentinelId, squadId, persist, true);
        }

        public async Task<ICollector> CreateCollectorAsync(string target, IPAddress address, string configId, TimeSpan interval, string sessionId, bool autoStart, bool persist = true)
        {
            // Creation runs on a thread-pool thread with fixed choices: AllHops mode, and no host
            // name, description, start time, sentinel or squad.
            return await Task.Run(() => CreateCollector(target, address, null, configId, interval, null, 0, CollectorMode.AllHops, sessionId, null, 0, persist, autoStart)).ConfigureAwait(false);
        }

        Collector CreateCollector(string target, IPAddress address, string hostName, string configId, TimeSpan interval, string description, long startTime, CollectorMode mode, string sessionId, string sentinelId, long squadId, bool persist, bool start)
        {
            // At least one of target or address is needed, and a whitespace-only target counts as
            // missing.
            if (string.IsNullOrWhiteSpace(target) && address == null)
                throw new ArgumentException("A trace needs a target", nameof(target));
            // For example, a target of "  " with an address given becomes that address's text.
            target = string.IsNullOrWhiteSpace(target) ? address.ToString() : target.Trim();
            // A lookup happens only when no address was given, and ResolveAddress throws
            // ArgumentException when nothing resolves.
            address = address ?? ResolveAddress(target, AddressFamily.Unspecified);
            // A target that is not a literal IP becomes the host name, so a name like example.com
            // is kept; a literal leaves hostName null.
            if (hostName == null && !IPAddress.TryParse(target, out _))
                hostName = target;

            // A missing sessionId gets a new ID and a missing configId falls back to
            // DefaultConfigID. A positive startTime is read as UTC ticks, otherwise the time is
            // now, and persist picks PersistLocally or AdHoc.
            Collector collector = new Collector(this, sessionId ?? Collector.NewID(), target, address, hostName, configId ?? DefaultConfigID, interval, description,
                startTime > 0 ? new DateTime(startTime, DateTimeKind.Utc) : DateTime.UtcNow, mode, sentinelId, squadId,
                persist ? SessionPersistenceMode.PersistLocally : SessionPersistenceMode.AdHoc);
            // Registering first means a duplicate ID throws before anything is written to the
            // store.
            Register(collector);
            if (persist)
                Store.WriteSession(collector.Export(DateTime.MinValue, DateTime.MaxValue, 0));
            collector.ResolveTargetName();
            if (start)
                collector.Start();
            return collector;
        }

        /// <summary>
        /// The duplicate check and the add share one lock, so two registrations of the same ID
        /// cannot both succeed.
        /// </summary>
        void Register(Collector collector)
        {
            lock (_Collectors)
            {
                if (_Collectors.ContainsKey(collector.CollectorID))
                    throw new InvalidOperationException("Session " + collector.CollectorID + " is already open");
                _Collectors.Add(collector.CollectorID, collector);
            }
        }

        /// <summary>
        /// The first address of the name, of the given family or else IPv4 before IPv6.
        /// </summary>
        internal IPAddress ResolveAddress(string target, AddressFamily family)
        {
            // A literal address is returned as it is, with no lookup, whatever family was asked
            // for.
            if (IPAddress.TryParse(target, out IPAddress literal))
                return literal;

            // Example: InterNetworkV6 tries v6, v4, then v6 again; Unspecified or any other family
            // tries v4, then v6.
            AddressFamily[] families = family == AddressFamily.InterNetwork || family == AddressFamily.InterNetworkV6
                ? new[] { family, AddressFamily.InterNetwork, AddressFamily.InterNetworkV6 }
                : new[] { AddressFamily.InterNetwork, AddressFamily.InterNetworkV6 };
            foreach (AddressFamily f in families)
            {
                IPAddress[] addresses;
                try
                {
                    addresses = AddressResolver.ResolveAddresses(target, f);
                }
                catch (SocketException)
                {
                    // A SocketException for one family moves on to the next; other exceptions
                    // propagate.
                    continue;
                }
                if (addresses != null && addresses.Length > 0)
                    return addresses[0];
            }

            // Reached when every family failed or returned no addresses.
            throw new ArgumentException("Unable to resolve " + target, nameof(target));
        }

        /// <summary>
        /// Passes a collector's status on to CollectionStatusEvent; a closed collector is then
        /// forgotten.
        /// </summary>
        internal void OnCollectorStatus(Collector collector, ICollectorStatusEventArgs e)
        {
            // The event fires for every action, before any removal and outside the lock.
            CollectionStatusEvent?.Invoke(e);
            if (e.Action == CollectorAction.Closed)
            {
                // Removing an ID that is already gone is not an error.
                lock (_Collectors)
                    _Collectors.Remove(collector.CollectorID);
            }
        }

        public string[] GetRunningCollectorsIDs()
        {
            // Works on the snapshot from GetCollectors, so each status is read outside the lock.
            return GetCollectors().Where(c => c.GetStatus() == CollectorStatus.Running).Select(c => c.CollectorID).ToArray();
        }

        public ICollector[] GetCollectors()
        {
            // Returns a copy ordered by StartTime, so callers can iterate it while collectors are
            // added or removed.
            lock (_Collectors)
                return _Collectors.Values.OrderBy(c => c.StartTime).ToArray();
        }

        public ICollector GetCollectorByID(string collectorID)
        {
            // Null is answered here because a Dictionary lookup throws on a null key.
            if (collectorID == null)
                return null;
            lock (_Collectors)
                return _Collectors.TryGetValue(collectorID, out Collector collector) ? collector : null;
        }

        public Task<ICollector> GetCollectorByIDAsync(string collectorID)
        {
            return Task.FromResult(GetCollectorByID(collectorID));
        }

        /// <summary>
        /// A collector's ID is its session's ID: this is the session's ID when an open collector holds
        /// it, else null.
        /// </summary>
        public string GetCollectorIDBySessionID(string sessionID)
        {
            // Returns the collector's own ID, so the case can differ from the input: asking for
            // "ABC" when "abc" is open returns "abc".
            return GetCollectorByID(sessionID)?.CollectorID;
        }

        public ISummary CreateSummary(string name, bool includeRunning = false)
        {
            // Each summary gets a fresh ID from Collector.NewID, and Add throws if that ID is
            // already present.
            SessionSummary summary = new SessionSummary(this, includeRunning, null, name, Collector.NewID());
            lock (_Summaries)
                _Summaries.Add(summary.SessionId, summary);
            return summary;
        }

        public ISummary[] GetSummaries()
        {
            lock (_Summaries)
                return _Summaries.Values.ToArray();
        }

        public ISummary GetSummary(string uniqueID)
        {
            if (uniqueID == null)
                return null;
            lock (_Summaries)
                return _Summaries.TryGetValue(uniqueID, out SessionSummary summary) ? summary : null;
        }

        public bool RenameSummary(string uniqueID, string name)
        {
            ISummary summary = GetSummary(uniqueID);
            // Returns false only when no summary has that ID.
            summary?.SetName(name);
            return summary != null;
        }

        public bool CloseSummary(string uniqueID)
        {
            SessionSummary summary;
            lock (_Summaries)
            {
                // Only the removal runs under the lock; the summary is disposed after the lock is
                // released.
                if (uniqueID == null || !_Summaries.Remove(uniqueID, out summary))
                    return false;
            }
            summary.Dispose();
            return true;
        }

        public ISessionSnapshot[] GetStoredSessions()
        {
            // IsRunning is set from the open collectors; a session with no open collector compares
            // null with Running and gets false.
            List<SessionSnapshot> sessions = Store.GetSessions();
            foreach (SessionSnapshot session in sessions)
                session.IsRunning = GetCollectorByID(session.SessionID)?.GetStatus() == CollectorStatus.Running;
            return sessions.ToArray();
        }

        public long GetSampleCount(string sessionID)
        {
            // An open collector answers from memory; otherwise the store answers, and a negative
            // count from it means no such session.
            ICollector collector = GetCollectorByID(sessionID);
            if (collector != null)
                return collector.GetSampleCount();
            long count = Store.GetSampleCount(sessionID);
            if (count < 0)
                throw new KeyNotFoundException("No session " + sessionID);
            return count;
        }

        public string LoadSession(string sessionID)
        {
            // An already open session returns its ID without reading the store, so loading it
            // again does not trip the duplicate check in Register.
            ICollector open = GetCollectorByID(sessionID);
            if (open != null)
                return open.CollectorID;

            SessionData data = Store.ReadSession(sessionID) ?? throw new KeyNotFoundException("No session " + sessionID);
            // A loaded session is kept locally but is neither started nor written back.
            Collector collector = Collector.FromData(this, data, SessionPersistenceMode.PersistLocally);
            Register(collector);
            return collector.CollectorID;
        }

        public bool DeleteSession(string sessionID)
        {
            ICollector open = GetCollectorByID(sessionID);
            // Passes true here, where Dispose passes false.
            open?.Close(true);
            // The store call is the left operand, so it always runs. The result is true if the
            // store deleted a row or an open collector was closed.
            return Store.DeleteSession(sessionID) || open != null;
        }

        public Task<byte[]> SavePP2(string collectorID, DateTime begin, DateTime end, int maxSamples, LicenseStatusMode licenseMode)
        {
            // The cast holds because Register is the only way into the map and it takes a
            // Collector.
            Collector collector = (Collector)GetCollectorByID(collectorID);
            // A default end is treated as open-ended.
            if (end == default(DateTime))
                end = DateTime.MaxValue;

            SessionData data;
            if (collector != null)
            {
                data = collector.Export(begin, end, maxSamples);
            }
            else
            {
                // A closed kept session is read back from the store first.
                data = Store.ReadSession(collectorID) ?? throw new KeyNotFoundException("No session " + collectorID);
                // A temporary AdHoc collector is built only for its Export filter and is never
                // registered.
                data = Collector.FromData(this, data, SessionPersistenceMode.AdHoc).Export(begin, end, maxSamples);
            }

            // The caller's licence mode is stamped after export, replacing whatever the data held.
            data.LicenseMode = (int)licenseMode;
            return Task.FromResult(data.ToBytes());
        }

        public string LoadPP2(byte[] data, string description, long squadId, bool autoStart, string sessionID, string sentinelID, bool persist)
        {
            // The imported ID is replaced by sessionID or a fresh ID. A null description keeps the
            // imported one, while sentinel and squad are always overwritten.
            SessionData session = SessionData.FromBytes(data);
            session.SessionID = sessionID ?? Collector.NewID();
            session.Description = description ?? session.Description;
            session.SentinelID = sentinelID;
            session.SquadID = squadId;

            // Registered before the store write, so a duplicate sessionID throws before anything
            // is stored.
            Collector collector = Collector.FromData(this, session, persist ? SessionPersistenceMode.PersistLocally : SessionPersistenceMode.AdHoc);
            Register(collector);
            // The imported data is what gets stored, not a fresh export from the collector.
            if (persist)
                Store.WriteSession(session);
            if (autoStart)
                collector.Start();
            return collector.CollectorID;
        }

        /// <summary>
        /// Closes every collector (kept sessions stay in the store) and summary.
        /// </summary>
        public void Dispose()
        {
            // Iterates a snapshot, so closes that remove entries through OnCollectorStatus do not
            // disturb the loop.
            foreach (ICollector collector in GetCollectors())
                collector.Close(false);
            foreach (ISummary summary in GetSummaries())
                CloseSummary(summary.SessionId);
            // The store is released last, after every collector and summary is closed.
            Store.Dispose();
        }
    }
}
