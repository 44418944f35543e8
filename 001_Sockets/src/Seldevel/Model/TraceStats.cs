/*
 * Defines per-host statistics and a container for a whole trace. HostTraceStats.FromSamples treats
 * all samples as one DataPointBucket with jitter, adds the latest latency and a population
 * standard deviation, and fills a name-to-value map limited to the requested names. TraceStats
 * keeps the host stats in their given order, plus StatDefinitions that are set later.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldevel.Model
{
    /// <summary>
    /// The statistics of one host over a time range. Latencies are milliseconds; Cur is the latest
    /// sample's latency, -1 when it was lost.
    /// </summary>
    public interface IHostTraceStats
    {
        int HostID { get; }

        int HopNumber { get; }

        int SampleCount { get; }

        int LostCount { get; }

        double LostPc { get; }

        float Min { get; }

        float Avg { get; }

        float Max { get; }

        float Cur { get; }

        float Jitter { get; }

        float StdDev { get; }

        double? GetValue(string statName);
    }

    /// <summary>
    /// Per-host statistics of a trace: GetHostIDs() lists the host IDs, GetHostStats() their stats in the same order.
    /// </summary>
    public interface ITraceStats
    {
        DateTime Start { get; }

        DateTime End { get; }

        StatDefinitions StatDefs { get; }

        int[] GetHostIDs();

        IHostTraceStats[] GetHostStats();

        void SetStatDefs(StatDefinitions statDefs);
    }

    public class HostTraceStats : IHostTraceStats
    {
        /// <summary>
        /// The names that GetValue answers.
        /// </summary>
        public static readonly string[] StatNames = { "Hop", "Count", "Lost", "PL%", "Min", "Avg", "Max", "Cur", "Jitter", "StDev" };

        /// <summary>
        /// Holds only the requested stats, so GetValue returns null for the rest.
        /// </summary>
        readonly Dictionary<string, double> _Values = new Dictionary<string, double>();

        public int HostID { get; set; }

        public int HopNumber { get; set; }

        public int SampleCount { get; set; }

        public int LostCount { get; set; }

        public double LostPc { get; set; }

        public float Min { get; set; }

        public float Avg { get; set; }

        public float Max { get; set; }

        public float Cur { get; set; }

        public float Jitter { get; set; }

        public float StdDev { get; set; }

        public double? GetValue(string statName)
        {
            // A null name and an unrequested name both give null.
            return statName != null && _Values.TryGetValue(statName, out double value) ? value : (double?)null;
        }

        /// <summary>
        /// Computes a host's stats from its samples in time order; statNames limits the values that
        /// GetValue answers (null for all).
        /// </summary>
        public static HostTraceStats FromSamples(IHost host, IReadOnlyList<Sample> samples, string[] statNames)
        {
            // The whole range is reduced as one bucket with jitter; the bucket's time and index go
            // unused.
            DataPointBucket bucket = DataPointBucket.FromSamples(DateTime.MinValue, 0, samples, true);
            // SampleCount counts replies only: 3 replies and 1 loss give 3, a LostCount of 1 and a
            // LostPc of 25. Cur is 0 with no samples and -1 when the latest sample was lost.
            HostTraceStats stats = new HostTraceStats
            {
                HostID = host.HostID,
                HopNumber = host.HopNumber,
                SampleCount = bucket.LatencyCount,
                LostCount = bucket.LostPacketCount,
                LostPc = bucket.LostPacketPc,
                Min = bucket.LatencyMinimum,
                Avg = bucket.AverageLatency,
                Max = bucket.LatencyMaximum,
                Jitter = bucket.Jitter,
                Cur = samples.Count == 0 ? 0 : samples[samples.Count - 1].Lost ? -1 : samples[samples.Count - 1].Latency
            };

            if (stats.SampleCount > 0)
            {
                // Population variance over replies: 10 and 14 have a mean of 12, a variance of 4
                // and a deviation of 2.
                double variance = samples.Where(s => !s.Lost).Sum(s => (s.Latency - stats.Avg) * (double)(s.Latency - stats.Avg)) / stats.SampleCount;
                stats.StdDev = (float)Math.Sqrt(variance);
            }

            // These values must line up index by index with StatNames, so adding a stat means
            // changing both arrays together.
            double[] values = { stats.HopNumber, stats.SampleCount, stats.LostCount, stats.LostPc, stats.Min, stats.Avg, stats.Max, stats.Cur, stats.Jitter, stats.StdDev };
            for (int i = 0; i < StatNames.Length; i++)
            {
                // Names are matched exactly, including case.
                if (statNames == null || statNames.Contains(StatNames[i]))
                    stats._Values[StatNames[i]] = values[i];
            }

            return stats;
        }
    }

    public class TraceStats : ITraceStats
    {
        /// <summary>
        /// The array is held as given.
        /// </summary>
        readonly IHostTraceStats[] _Hosts;

        public TraceStats(DateTime start, DateTime end, IHostTraceStats[] hosts)
        {
            Start = start;
            End = end;
            _Hosts = hosts;
        }

        public DateTime Start { get; }

        public DateTime End { get; }

        public StatDefinitions StatDefs { get; private set; }

        public int[] GetHostIDs()
        {
            // IDs come in the same order as GetHostStats.
            return _Hosts.Select(h => h.HostID).ToArray();
        }

        public IHostTraceStats[] GetHostStats()
        {
            // Returns a copy of the array; the stat objects in it are shared.
            return _Hosts.ToArray();
        }

        public void SetStatDefs(StatDefinitions statDefs)
        {
            // StatDefs stays null until this is called, and the computed stats do not read it.
            StatDefs = statDefs;
        }
    }
}
