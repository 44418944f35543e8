using System.Collections.Generic;
using System.Linq;
using Seldevel.Controller;
using Seldevel.Model;

namespace BandwidthTests
{
    /// <summary>
    /// The trace stats of some hosts over a time range, as the tests read them: a host's average
    /// latency, standard deviation and jitter are in milliseconds. A host without stats reads as
    /// zero.
    /// </summary>
    public class InsightStatistics
    {
        readonly Dictionary<int, IHostTraceStats> _Stats;

        internal InsightStatistics(ITraceStats stats)
        {
            _Stats = stats.GetHostStats().GroupBy(s => s.HostID).ToDictionary(g => g.Key, g => g.First());
        }

        internal IHostTraceStats Get(IHost host)
        {
            return host != null && _Stats.TryGetValue(host.HostID, out IHostTraceStats stats) ? stats : null;
        }

        public float GetAverageLatency(IHost host)
        {
            return Get(host)?.Avg ?? 0;
        }

        public float GetStandardDeviation(IHost host)
        {
            return Get(host)?.StdDev ?? 0;
        }

        public float GetJitter(IHost host)
        {
            return Get(host)?.Jitter ?? 0;
        }

        /// <summary>
        /// The replies the host gave.
        /// </summary>
        public int GetReceivedCount(IHost host)
        {
            return Get(host)?.SampleCount ?? 0;
        }

        /// <summary>
        /// The probes sent to the host: its replies and its losses.
        /// </summary>
        internal int GetSentCount(IHost host)
        {
            IHostTraceStats stats = Get(host);
            return stats == null ? 0 : stats.SampleCount + stats.LostCount;
        }

        internal double GetLostPercent(IHost host)
        {
            return Get(host)?.LostPc ?? 0;
        }
    }

    /// <summary>
    /// The loss that the client saw to a host over the whole session, whatever range is judged.
    /// </summary>
    public class ClientChecker
    {
        readonly ICollector _Collector;

        internal ClientChecker(ICollector collector)
        {
            _Collector = collector;
        }

        public float GetLostPercentage(IHost host)
        {
            List<Sample> samples = _Collector.GetSamples(host.HostID, System.DateTime.MinValue, System.DateTime.MaxValue);
            return samples.Count == 0 ? 0 : samples.Count(s => s.Lost) * 100f / samples.Count;
        }
    }

    /// <summary>
    /// A host's latency averaged over its latest replies within the judged range.
    /// </summary>
    public class RollingMillisecondAverager
    {
        const int Window = 10;

        readonly TestContext _Context;

        internal RollingMillisecondAverager(TestContext context)
        {
            _Context = context;
        }

        public float GetAverage(IHost host)
        {
            List<Sample> replies = _Context.GetSamples(host).Where(s => !s.Lost).ToList();
            return replies.Count == 0 ? 0 : replies.Skip(replies.Count - Window).Average(s => s.Latency);
        }
    }
}
