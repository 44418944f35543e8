using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;

namespace BandwidthTests
{
    /// <summary>
    /// What an insight test judges: one collector's route and samples over a time range. The route
    /// is taken once, so every call of a test sees the same hops in the same order.
    /// </summary>
    public class TestContext
    {
        const int NearHops = 5;

        readonly ICollector _Collector;
        readonly IDateTimeRange _Range;
        readonly IHost[] _Hops;
        InsightStatistics _Statistics;

        public TestContext(ICollector collector, IDateTimeRange range)
        {
            _Collector = collector;
            _Range = range;
            _Hops = collector.GetRoute();
            ClientChecker = new ClientChecker(collector);
            RollingMillisecondAverager = new RollingMillisecondAverager(this);
        }

        public ClientChecker ClientChecker { get; }

        public RollingMillisecondAverager RollingMillisecondAverager { get; }

        /// <summary>
        /// The stats of every hop over the range.
        /// </summary>
        public InsightStatistics Statistics => _Statistics ?? (_Statistics = GetStats(_Hops, _Range));

        public IDateTimeRange GetTimeRange()
        {
            return _Range;
        }

        public IHost GetTargetHost()
        {
            return _Collector.TargetHost;
        }

        /// <summary>
        /// The route's hops in hop order, the target last.
        /// </summary>
        public IHost[] GetHops()
        {
            return (IHost[])_Hops.Clone();
        }

        /// <summary>
        /// The number of hops on the route.
        /// </summary>
        public int GetHopCount()
        {
            return _Hops.Length;
        }

        /// <summary>
        /// The hops that were probed within the range.
        /// </summary>
        public IEnumerable<IHost> GetHosts()
        {
            return _Hops.Where(h => Statistics.GetSentCount(h) > 0);
        }

        /// <summary>
        /// The hops that answered within the range.
        /// </summary>
        public IEnumerable<IHost> GetRespondingHosts()
        {
            return _Hops.Where(h => Statistics.GetReceivedCount(h) > 0);
        }

        /// <summary>
        /// The index-th hop that answered.
        /// </summary>
        public IHost GetRespondingHost(int index)
        {
            return GetRespondingHosts().ElementAtOrDefault(index);
        }

        /// <summary>
        /// Whether the target answered within the range.
        /// </summary>
        public bool HasTargetResponded()
        {
            return Statistics.GetReceivedCount(GetTargetHost()) > 0;
        }

        /// <summary>
        /// The replies of all hops within the range.
        /// </summary>
        public int GetResponseCount()
        {
            return _Hops.Sum(h => Statistics.GetReceivedCount(h));
        }

        /// <summary>
        /// The hops whose loss is a red herring: they lose more than the target does, so their loss
        /// does not carry on to it. A hop that never answers is one of them.
        /// </summary>
        public List<IHost> GetAllHosts()
        {
            IHost target = GetTargetHost();
            double targetLoss = Statistics.GetLostPercent(target);
            return _Hops.Where(h => h.HostID != target.HostID && Statistics.GetSentCount(h) > 0 && Statistics.GetLostPercent(h) > targetLoss).ToList();
        }

        /// <summary>
        /// The hops whose latency is a red herring: they answer more slowly on average than the
        /// target does, so their delay does not carry on to it.
        /// </summary>
        public List<IHost> GetLatencyRedHerrings()
        {
            IHost target = GetTargetHost();
            if (Statistics.GetReceivedCount(target) == 0)
                return new List<IHost>();
            float targetLatency = Statistics.GetAverageLatency(target);
            return _Hops.Where(x => x.HostID != target.HostID && Statistics.GetReceivedCount(x) > 0 && Statistics.GetAverageLatency(x) > targetLatency).ToList();
        }

        public int GetHopNumber(IHost host)
        {
            return host.HopNumber;
        }

        public IHost GetHost(int hostID)
        {
            return _Collector.GetHost(hostID);
        }

        /// <summary>
        /// The id that names the host across sessions: its session's id and its own.
        /// </summary>
        public string GetUniqueID(IHost host)
        {
            return _Collector.CollectorID + ":" + host.HostID;
        }

        /// <summary>
        /// The hop at that position of the route; an empty host beyond it.
        /// </summary>
        public IHost GetWanHop(int hopNumber)
        {
            return _Collector.GetHopHost(hopNumber);
        }

        /// <summary>
        /// The first hop with an address outside the local network; the target when every hop is
        /// local.
        /// </summary>
        public IHost GetWanHopOfInterest()
        {
            return _Hops.FirstOrDefault(h => !h.IsEmpty() && !IpAddressHelper.IsLanAddress(h.IPAddress)) ?? GetTargetHost();
        }

        public List<IHost> GetHostsWithinFiveHops()
        {
            return _Hops.Where(h => h.HopNumber <= NearHops).ToList();
        }

        public IDataPointBuckets GetDataPointBuckets(IHost host, TimeSpan period, bool includeJitter, bool includeEmpty)
        {
            return _Collector.GetDataPointBuckets(host.HostID, _Range.Start, _Range.End, period.Ticks, includeJitter, includeEmpty);
        }

        /// <summary>
        /// The start of the bucket's period: buckets are counted from the range's start.
        /// </summary>
        public DateTime GetBucketTime(TimeSpan period, IDataPointBucket bucket)
        {
            return _Range.Start + TimeSpan.FromTicks(period.Ticks * bucket.Index);
        }

        public InsightStatistics GetStats(IEnumerable<IHost> hosts, IDateTimeRange range)
        {
            return new InsightStatistics(_Collector.GetTraceStats(range.Start, range.End, hosts.Select(x => x.HostID).ToArray()));
        }

        internal List<Sample> GetSamples(IHost host)
        {
            return _Collector.GetSamples(host.HostID, _Range.Start, _Range.End);
        }
    }
}
