/*
 * Gives read access to a collector's hosts, route, samples, statistics and comments, and converts
 * the session to and from SessionData. Queries take _Lock only for the lookup and return new
 * arrays or copies, not the live lists. Comment edits take _PersistLock, then _Lock, and release
 * _Lock before any store write. FromData replays stored hosts and samples, rebuilds the route from
 * hop numbers and moves the host and comment ID counters past every loaded ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Seldevel.Controller
{
    public partial class Collector
    {
        public IHost GetHost(int hostID)
        {
            lock (_Lock) return GetHostLocked(hostID);
        }

        Host GetHostLocked(int hostID)
        {
            return _Hosts.FirstOrDefault(h => h.HostID == hostID);
        }

        Host FindHost(int hostID)
        {
            // Unlike GetHost, an unknown ID throws KeyNotFoundException naming the session, so
            // callers never receive null.
            return (Host)GetHost(hostID) ?? throw new KeyNotFoundException("No host " + hostID + " in session " + SessionID);
        }

        public IHost[] GetHosts()
        {
            lock (_Lock) return _Hosts.ToArray();
        }

        public IEnumerable<IHost> GetHosts(int hostID)
        {
            // ToArray runs the filter while the lock is held; a lazy query would run after it is
            // released.
            lock (_Lock) return _Hosts.Where(h => h.HostID == hostID).ToArray();
        }

        /// <summary>
        /// The hosts of the current route in hop order, the target last.
        /// </summary>
        public IHost[] GetRoute()
        {
            // Before any route is known, the target stands alone as a one-hop route; otherwise
            // each route ID is looked up in _Hosts.
            lock (_Lock)
                return _Route.Count == 0 ? new IHost[] { _Target } : _Route.Select(GetHostLocked).ToArray();
        }

        /// <summary>
        /// The host at a hop of the current route; past the route, a host without address.
        /// </summary>
        public IHost GetHopHost(int hopNumber)
        {
            IHost[] route = GetRoute();
            // Hops count from 1, so hop 1 is route[0]; with a three-host route, hop 0 or hop 4
            // gets a new address-less Host with ID 0 that is not added to the collector.
            return hopNumber >= 1 && hopNumber <= route.Length ? route[hopNumber - 1] : new Host(CollectorID, 0, null, hopNumber, false);
        }

        public IHostEvents GetHostEvents(int hostID)
        {
            // An unknown ID gives null rather than throwing, since casting null to Host succeeds.
            return (Host)GetHost(hostID);
        }

        public List<Sample> GetSamples(int hostID, DateTime start, DateTime end)
        {
            // Throws for an unknown host; start and end are used as given, without Bound's
            // substitution.
            return FindHost(hostID).GetSamples(start, end);
        }

        public long GetSampleCount()
        {
            lock (_Lock) return _SampleCount;
        }

        /// <summary>
        /// The times of the session's first and last samples; its start time while it has none.
        /// </summary>
        public IDateTimeRange GetDataTemporals()
        {
            lock (_Lock)
                return new DateTimeRange(_FirstSample ?? StartTime, _LastSample ?? StartTime);
        }

        public IDataPointBuckets GetDataPointBuckets(int hostID, DateTime start, DateTime end, long periodTicks, bool includeJitter, bool includeEmpty)
        {
            Host host = FindHost(hostID);
            Bound(ref start, ref end);
            return DataPointBuckets.Build(hostID, host.GetSamples(start, end), start, end, TimeSpan.FromTicks(periodTicks), includeJitter, includeEmpty);
        }

        /// <summary>
        /// Stats of the given hosts, or of the current route's hosts when none are given.
        /// </summary>
        public ITraceStats GetTraceStats(DateTime start, DateTime end, int[] hostIDs)
        {
            return GetTraceStatsByHostIDs(hostIDs, start, end, null);
        }

        public ITraceStats GetTraceStatsByHostIDs(int[] hostIDs, DateTime start, DateTime end, string[] statNames)
        {
            Bound(ref start, ref end);
            // Null or empty IDs select the current route, or the target alone; unknown IDs are
            // dropped instead of throwing, and each ID is looked up under its own lock.
            IEnumerable<IHost> hosts = hostIDs == null || hostIDs.Length == 0 ? GetRoute() : hostIDs.Select(GetHost).Where(h => h != null);
            IHostTraceStats[] stats = hosts.Select(h => HostTraceStats.FromSamples(h, ((Host)h).GetSamples(start, end), statNames)).ToArray();
            return new TraceStats(start, end, stats);
        }

        /// <summary>
        /// DateTime.MinValue as start, or MinValue or MaxValue as end, stand for the session's own
        /// first and last sample.
        /// </summary>
        void Bound(ref DateTime start, ref DateTime end)
        {
            // Read once, so both substitutions use the same pair of bounds.
            IDateTimeRange range = GetDataTemporals();
            if (start == DateTime.MinValue)
                start = range.Start;
            // End takes either extreme as the marker, while start takes only MinValue; a MaxValue
            // start stays unchanged.
            if (end == DateTime.MinValue || end == DateTime.MaxValue)
                end = range.End;
        }

        /// <summary>
        /// Insert gives the comment the next ID; Update and Delete find it by its ID. Returns the
        /// comment as stored (for Delete, as it was).
        /// </summary>
        public CommentRecord UpdateComment(CommentRecord comment, CommentAction action)
        {
            CommentRecord stored;
            // _PersistLock is held across the store write, so store writes for this collector's
            // comments follow the order of the in-memory changes; readers of _Lock wait only for
            // the list change.
            lock (_PersistLock)
            {
                lock (_Lock)
                {
                    if (action == CommentAction.Insert)
                    {
                        // The caller's object is copied, so its later changes don't reach the
                        // stored comment.
                        stored = comment.Copy();
                        // IDs rise by one per insert; after FromData loads IDs 1 and 4, the next
                        // insert gets 5.
                        stored.Id(_NextCommentID++);
                        _Comments.Add(stored);
                    }
                    else
                    {
                        // An unknown ID throws before anything is changed in memory or in the
                        // store.
                        stored = _Comments.FirstOrDefault(c => c.Id() == comment.Id()) ?? throw new KeyNotFoundException("No comment " + comment.Id() + " in session " + SessionID);
                        if (action == CommentAction.Delete)
                        {
                            _Comments.Remove(stored);
                        }
                        else
                        {
                            stored.Text(comment.Text());
                            stored.Date(comment.Date());
                            stored.IsPublic(comment.IsPublic());
                        }
                    }
                }

                // Sessions that are not kept change in memory only; nothing is written to the
                // store.
                if (ShouldPerformPersist())
                {
                    if (action == CommentAction.Delete)
                        _Server.Store.DeleteComment(SessionID, stored.Id());
                    else
                        _Server.Store.SaveComment(SessionID, ToCommentData(stored));
                }
            }

            return stored.Copy();
        }

        public IEnumerable<CommentRecord> GetComments()
        {
            lock (_Lock)
                return _Comments.OrderBy(c => c.Date()).Select(c => c.Copy()).ToArray();
        }

        internal SessionData Export(DateTime begin, DateTime end, int maxRounds)
        {
            lock (_Lock) return ToSessionData(begin, end, maxRounds);
        }

        /// <summary>
        /// The session with the samples from begin to end, limited to the latest maxRounds rounds
        /// when maxRounds is above zero. Call under the lock.
        /// </summary>
        SessionData ToSessionData(DateTime begin, DateTime end, int maxRounds)
        {
            // maxRounds counts distinct sample times over all hosts: times 10:00, 10:01 and 10:02
            // with maxRounds 2 move begin to 10:01. Zero or less, or no samples in range, keeps
            // begin as given.
            if (maxRounds > 0)
            {
                DateTime[] times = _Hosts.SelectMany(h => h.GetSamples(begin, end)).Select(s => s.Time).Distinct().OrderByDescending(t => t).Take(maxRounds).ToArray();
                if (times.Length > 0)
                    begin = times[times.Length - 1];
            }

            // EndTicks is the last sample's time, or StartTime if none. Hosts on the target or
            // current route keep their hop number; every other host is written with hop 0.
            return new SessionData
            {
                SessionID = SessionID,
                TargetName = TargetName,
                TargetAddress = _Target.IPAddress.ToString(),
                Description = Description,
                ConfigID = _Config.ConfigID,
                IntervalTicks = _Interval.Ticks,
                StartTicks = StartTime.Ticks,
                EndTicks = (_LastSample ?? StartTime).Ticks,
                Mode = (int)_Mode,
                PersistenceMode = (int)_Config.PersistenceMode,
                SentinelID = SentinelID,
                SquadID = SquadID,
                MaxHops = _Config.MaxHops,
                Hosts = _Hosts.Select(h => ToHostData(h, begin, end, h.HostID == TargetHostID || _Route.Contains(h.HostID) ? (int?)null : 0)).ToList(),
                Comments = _Comments.Select(ToCommentData).ToList()
            };
        }

        /// <summary>
        /// A host outside the current route is written with hop number 0 (hop given as 0).
        /// </summary>
        static HostData ToHostData(Host host, DateTime begin, DateTime end, int? hop)
        {
            // Lost samples are written with NaN latency, which FromData reads back as lost.
            List<Sample> samples = host.GetSamples(begin, end);
            return new HostData
            {
                HostID = host.HostID,
                HopNumber = hop ?? host.HopNumber,
                Address = host.IsEmpty() ? null : host.IPAddress.ToString(),
                DnsName = host.DnsName,
                CustomName = host.CustomName,
                IsTarget = host.IsTarget,
                CustomValues = host.CustomValues.ToDictionary(v => v.Key, v => v.Value),
                Times = samples.Select(s => s.Time.Ticks).ToArray(),
                Latencies = samples.Select(s => s.Lost ? float.NaN : s.Latency).ToArray()
            };
        }

        static CommentData ToCommentData(CommentRecord comment)
        {
            return new CommentData { Id = comment.Id(), DateTicks = comment.Date().Ticks, Text = comment.Text(), IsPublic = comment.IsPublic() };
        }

        /// <summary>
        /// A paused collector holding a stored or loaded session.
        /// </summary>
        internal static Collector FromData(PingServer server, SessionData data, SessionPersistenceMode persistence)
        {
            // A session without a target host fails to load. The session's TargetAddress is
            // preferred over the target host's own address.
            HostData targetData = data.Hosts.FirstOrDefault(h => h.IsTarget) ?? throw new System.IO.InvalidDataException("The session has no target host");
            Collector collector = new Collector(server, data.SessionID, data.TargetName, ParseAddress(data.TargetAddress ?? targetData.Address), targetData.DnsName,
                data.ConfigID, TimeSpan.FromTicks(data.IntervalTicks), data.Description, new DateTime(data.StartTicks, DateTimeKind.Utc),
                (CollectorMode)data.Mode, data.SentinelID, data.SquadID, persistence);
            // A stored MaxHops of zero or less keeps the new collector's value.
            collector._Config.MaxHops = data.MaxHops > 0 ? data.MaxHops : collector._Config.MaxHops;

            foreach (HostData hostData in data.Hosts.OrderBy(h => h.HostID))
            {
                // The target entry reuses the collector's own target object; each other host is
                // created with hop 0 and added to _Hosts.
                Host host = hostData.IsTarget ? collector._Target : new Host(collector.CollectorID, hostData.HostID, ParseAddress(hostData.Address), 0, false);
                if (host != collector._Target)
                    collector._Hosts.Add(host);
                host.HopNumber = hostData.HopNumber;
                host.DnsName = hostData.DnsName;
                host.CustomName = hostData.CustomName;
                foreach (KeyValuePair<string, string> value in hostData.CustomValues ?? new Dictionary<string, string>())
                    host.SetCustomValue(value.Key, value.Value);
                // Times and Latencies are parallel arrays, one sample per index, replayed through
                // Record in stored order.
                for (int i = 0; i < hostData.Times.Length; i++)
                    collector.Record(host, new Sample(new DateTime(hostData.Times[i], DateTimeKind.Utc), hostData.Latencies[i], float.IsNaN(hostData.Latencies[i])));
                // Keeps the host ID counter above every loaded ID: hosts 0, 3 and 7 leave it at
                // least 8.
                collector._NextHostID = Math.Max(collector._NextHostID, host.HostID + 1);
            }

            // The route is rebuilt from the hop numbers, up to the target's.
            int length = collector._Target.HopNumber;
            for (int hop = 1; hop <= length; hop++)
            {
                // At each hop before the target, the non-target host with that hop number and the
                // latest last sample is chosen, hosts without samples ranking lowest; an empty hop
                // gets a new address-less host with the next ID.
                Host host = hop == length ? collector._Target : collector._Hosts.Where(h => h.HopNumber == hop && !h.IsTarget).OrderByDescending(h => h.SampleCount == 0 ? DateTime.MinValue : h.GetSamples().Last().Time).FirstOrDefault() ?? new Host(collector.CollectorID, collector._NextHostID++, null, hop, false);
                if (!collector._Hosts.Contains(host))
                    collector._Hosts.Add(host);
                collector._Route.Add(host.HostID);
            }
            // A target hop of 0 leaves the route empty and not complete, so GetRoute gives the
            // target alone.
            collector._RouteComplete = length > 0;

            // Comments keep their stored IDs, and the comment ID counter moves past the highest,
            // so later inserts get unused IDs.
            foreach (CommentData comment in data.Comments)
            {
                CommentRecord record = new CommentRecord();
                record.Id(comment.Id);
                record.Date(new DateTime(comment.DateTicks, DateTimeKind.Utc));
                record.Text(comment.Text);
                record.IsPublic(comment.IsPublic);
                collector._Comments.Add(record);
                collector._NextCommentID = Math.Max(collector._NextCommentID, comment.Id + 1);
            }

            return collector;
        }

        static IPAddress ParseAddress(string address)
        {
            // Null or unparsable text yields a null address instead of failing the load.
            return address != null && IPAddress.TryParse(address, out IPAddress parsed) ? parsed : null;
        }
    }
}
