/*
 * Holds one trace session's state and drives its rounds. Start creates a cancellation source and
 * runs RunAsync on the thread pool, which repeats TraceRoundAsync and waits out the rest of each
 * interval; Pause and Close cancel that source. _Lock guards the in-memory state and _PersistLock
 * serializes store writes, and when both are needed _PersistLock is taken first. Setting changes
 * reach the store through SaveSessionRow only while the session is persisted, and events are
 * raised after the locks are released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Requests;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Seldevel.Controller
{
    /// <summary>
    /// Traces one target: on each interval it probes every hop up to the target and records a sample
    /// for each host. The target is host 1; other hosts are numbered as they are found. Its ID is
    /// its session's ID.
    /// </summary>
    public partial class Collector : SessionHandle, ICollector
    {
        /// <summary>
        /// The target is host 1; hosts found on the route are numbered from 2.
        /// </summary>
        public const int TargetHostID = 1;

        readonly PingServer _Server;
        /// <summary>
        /// Guards status, mode, interval, route, host list and settings; rounds read their settings
        /// under it.
        /// </summary>
        readonly object _Lock = new object();
        /// <summary>
        /// Serializes store writes; whenever both locks are held, this one is taken first, as in
        /// TraceRoundAsync, SaveSessionRow and SetPersistenceMode.
        /// </summary>
        readonly object _PersistLock = new object();
        readonly List<Host> _Hosts = new List<Host>();
        /// <summary>
        /// Host IDs in hop order: entry i is the host at hop i+1, and 0 fills a hop that SetHop
        /// padded.
        /// </summary>
        readonly List<int> _Route = new List<int>();
        readonly List<CommentRecord> _Comments = new List<CommentRecord>();
        readonly PacketGenConfig _Config = new PacketGenConfig();
        /// <summary>
        /// Released by SetTraceInterval so that a waiting RunAsync recomputes its wait at once.
        /// </summary>
        readonly SemaphoreSlim _Wake = new SemaphoreSlim(0);
        readonly Host _Target;

        /// <summary>
        /// A new collector starts paused; only Start moves it to Running.
        /// </summary>
        CollectorStatus _Status = CollectorStatus.Paused;
        CollectorMode _Mode;
        TimeSpan _Interval;
        /// <summary>
        /// True once a round has found the target's hop; rounds then probe only that many hops
        /// instead of MaxHops.
        /// </summary>
        bool _RouteComplete;
        int _NextHostID = TargetHostID + 1;
        long _NextCommentID = 1;
        long _SampleCount;
        DateTime? _FirstSample, _LastSample;
        /// <summary>
        /// Non-null only while running; each Start creates a fresh source, because a cancelled one
        /// cannot be reused.
        /// </summary>
        CancellationTokenSource _Cancel;

        public event CollectorStatusEventDelegate StatusChanged;
        public event TargetHostChangedDelegate TargetHostChanged;
        public event ConfigurationChangedDelegate ConfigurationChanged;
        public event TraceIntervalChangedDelegate TraceIntervalChanged;
        public event TraceEventDelegate TraceHop;

        internal Collector(PingServer server, string sessionID, string target, IPAddress address, string hostName, string configID, TimeSpan interval,
            string description, DateTime startTime, CollectorMode mode, string sentinelID, long squadID, SessionPersistenceMode persistence)
        {
            // A zero or negative interval is rejected here and in SetTraceInterval, so RunAsync
            // always measures its wait against a positive span.
            if (interval <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(interval), "The trace interval must be above zero");

            _Server = server;
            CollectorID = sessionID;
            TargetName = target;
            Description = description;
            StartTime = startTime;
            SentinelID = sentinelID;
            SquadID = squadID;
            _Mode = mode;
            _Interval = interval;
            _Config.ConfigID = configID;
            _Config.PersistenceMode = persistence;
            // The target enters _Hosts as host 1 at hop 0; a round in AllHops mode sets its real
            // hop.
            _Target = new Host(CollectorID, TargetHostID, address, 0, true) { DnsName = hostName };
            _Hosts.Add(_Target);
        }

        public string CollectorID { get; }

        public string SessionID => CollectorID;

        public string UniqueSessionID => SessionID;

        public string TargetName { get; }

        public string Description { get; private set; }

        public DateTime StartTime { get; }

        public string SentinelID { get; }

        public long SquadID { get; }

        public IHost TargetHost => _Target;

        public bool IsLive => GetStatus() == CollectorStatus.Running;

        public CollectorMode Mode
        {
            get { lock (_Lock) return _Mode; }
        }

        public string ConfigID
        {
            get { lock (_Lock) return _Config.ConfigID; }
        }

        /// <summary>
        /// Scans every summary of the server for an item that belongs to this collector.
        /// </summary>
        public string[] DBSummaryIDs => _Server.GetSummaries().Where(s => s.Items.Any(i => i.CollectorID == CollectorID)).Select(s => s.SessionId).ToArray();

        public bool IsFinalHopOnly() => Mode == CollectorMode.FinalHopOnly;

        /// <summary>
        /// A kept session has all of its data in the store.
        /// </summary>
        public override bool ShouldPerformPersist() => _Config.ShouldPerformPersist;

        public string GetOriginalTargetWithAlias() => TargetName;

        public CollectorStatus GetStatus()
        {
            lock (_Lock) return _Status;
        }

        public void Start()
        {
            CancellationToken token;
            lock (_Lock)
            {
                // Only a paused collector starts, so a closed one stays closed and a second Start
                // while running does nothing and raises no event.
                if (_Status != CollectorStatus.Paused)
                    return;
                _Status = CollectorStatus.Running;
                _Cancel = new CancellationTokenSource();
                token = _Cancel.Token;
            }

            // The loop runs unawaited, and StatusChanged fires as soon as it is scheduled.
            Task.Run(() => RunAsync(token));
            RaiseStatus(CollectorAction.Started, CollectorStatus.Running);
        }

        public void Pause()
        {
            lock (_Lock)
            {
                if (_Status != CollectorStatus.Running)
                    return;
                _Status = CollectorStatus.Paused;
                // Cancelling ends the wait in RunAsync, and a round that is still probing drops
                // its results.
                _Cancel.Cancel();
                _Cancel = null;
            }

            RaiseStatus(CollectorAction.Paused, CollectorStatus.Paused);
        }

        /// <summary>
        /// Stops the trace for good. A kept session stays in the store unless discardSession.
        /// </summary>
        public void Close(bool discardSession)
        {
            lock (_Lock)
            {
                if (_Status == CollectorStatus.Closed)
                    return;
                _Status = CollectorStatus.Closed;
                // A paused collector has no source, hence the null check.
                _Cancel?.Cancel();
                _Cancel = null;
            }

            lock (_PersistLock)
            {
                // Store rows are deleted only for a persisted session that is closed with
                // discardSession.
                if (ShouldPerformPersist() && discardSession)
                    _Server.Store.DeleteSession(SessionID);
            }

            RaiseStatus(CollectorAction.Closed, CollectorStatus.Closed);
        }

        public void AdjustRoute(bool finalHopOnly, int? maxHops)
        {
            lock (_Lock)
            {
                // The new mode applies from the next round, which reads it when it starts.
                _Mode = finalHopOnly ? CollectorMode.FinalHopOnly : CollectorMode.AllHops;
                if (maxHops.HasValue)
                {
                    // MaxHops is clamped to 1..255, so 300 becomes 255 and 0 becomes 1; the route
                    // is then searched for again.
                    _Config.MaxHops = Math.Max(1, Math.Min(255, maxHops.Value));
                    _RouteComplete = false;
                }
            }

            SaveSessionRow();
        }

        public void SetConfiguration(string configID)
        {
            lock (_Lock)
                _Config.ConfigID = configID;
            SaveSessionRow();
            ConfigurationChanged?.Invoke(new ConfigurationChangedArgs { CollectorID = CollectorID, ConfigID = configID });
        }

        public Task<string> GetConfigurationIDAsync()
        {
            return Task.FromResult(ConfigID);
        }

        public TimeSpan GetTraceInterval()
        {
            lock (_Lock) return _Interval;
        }

        public Task<TimeSpan> GetTraceIntervalAsync()
        {
            return Task.FromResult(GetTraceInterval());
        }

        public void SetTraceInterval(TimeSpan interval)
        {
            if (interval <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(interval), "The trace interval must be above zero");

            lock (_Lock)
                _Interval = interval;
            // Wakes RunAsync so that the new interval applies to the current wait: with 3 s
            // elapsed, a change from 10 s to 2 s starts the next round at once. A release with no
            // waiter only makes a later wait return early, and the loop then recomputes.
            _Wake.Release();
            SaveSessionRow();
            TraceIntervalChanged?.Invoke(new TraceIntervalChangedArgs { CollectorID = CollectorID, Interval = interval });
        }

        /// <summary>
        /// Keeping a session writes all of its data to the store; AdHoc removes it from there.
        /// </summary>
        public Task SetPersistenceMode(SessionPersistenceMode mode)
        {
            lock (_PersistLock)
            {
                SessionData data;
                lock (_Lock)
                {
                    // If the mode is unchanged, nothing is written or deleted.
                    if (_Config.PersistenceMode == mode)
                        return Task.CompletedTask;
                    _Config.PersistenceMode = mode;
                    data = ToSessionData(DateTime.MinValue, DateTime.MaxValue, 0);
                }

                // Switching to AdHoc removes the session from the store; any other mode writes the
                // whole session.
                if (mode == SessionPersistenceMode.AdHoc)
                    _Server.Store.DeleteSession(SessionID);
                else
                    _Server.Store.WriteSession(data);
            }

            // The work is done synchronously, so the task is already complete.
            return Task.CompletedTask;
        }

        public Task<SessionPersistenceMode> GetPersistenceModeAsync()
        {
            lock (_Lock) return Task.FromResult(_Config.PersistenceMode);
        }

        void RaiseStatus(CollectorAction action, CollectorStatus status)
        {
            CollectorStatusEventArgs args = new CollectorStatusEventArgs { Action = action, CollectorID = CollectorID, Status = status };
            StatusChanged?.Invoke(args);
            // The collector's own subscribers are notified first, then the server.
            _Server.OnCollectorStatus(this, args);
        }

        async Task RunAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // Timing starts with the round, so the interval covers round plus wait: a 5 s
                // interval and a 1.2 s round leave a 3.8 s wait, and a round longer than the
                // interval is followed at once by the next.
                System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
                try
                {
                    await TraceRoundAsync(token).ConfigureAwait(false);

                    // The wait is measured from the round's start; a changed interval wakes it.
                    TimeSpan remaining;
                    while ((remaining = GetTraceInterval() - watch.Elapsed) > TimeSpan.Zero)
                        await _Wake.WaitAsync(remaining, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Pause and Close stop the loop by cancelling either the round or the wait.
                    return;
                }
            }
        }

        void SaveSessionRow()
        {
            lock (_PersistLock)
            {
                SessionData data;
                lock (_Lock)
                {
                    // The session data is built under _Lock so it is consistent, and written to
                    // the store outside that lock.
                    if (!ShouldPerformPersist())
                        return;
                    data = ToSessionData(DateTime.MaxValue, DateTime.MaxValue, 0);
                }
                _Server.Store.SaveSession(data);
            }
        }

        void SaveHost(Host host)
        {
            lock (_PersistLock)
            {
                if (ShouldPerformPersist())
                    _Server.Store.SaveHost(SessionID, ToHostData(host, DateTime.MaxValue, DateTime.MaxValue, null));
            }
        }

        internal static string NewID()
        {
            // 32 hex digits without hyphens.
            return Guid.NewGuid().ToString("N");
        }
    }
}
