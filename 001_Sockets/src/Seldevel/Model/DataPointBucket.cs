/*
 * Turns one host's time-ordered samples into fixed-length periods. Build works out how many
 * periods cover the range and drops each sample in range into a period by its offset from start.
 * FromSamples then reduces each group to min, max, mean, jitter and loss share. DataPointBuckets
 * holds the result and hands out copies of its list.
 */
using System;
using System.Collections.Generic;

namespace Seldevel.Model
{
    /// <summary>
    /// The samples of one host over one period: latencies in milliseconds, jitter as the mean
    /// difference between consecutive replies, and the share of probes lost in percent.
    /// </summary>
    public interface IDataPointBucket
    {
        DateTime Time { get; }

        /// <summary>
        /// The period's position from the range start. It is kept when empty buckets are skipped,
        /// so indexes can have gaps.
        /// </summary>
        int Index { get; }

        float LatencyMinimum { get; }

        float AverageLatency { get; }

        float LatencyMaximum { get; }

        float Jitter { get; }

        int LatencyCount { get; }

        int LostPacketCount { get; }

        double LostPacketPc { get; }
    }

    /// <summary>
    /// The buckets of one host from StartTime, each Period long.
    /// </summary>
    public interface IDataPointBuckets
    {
        int HostID { get; }

        DateTime StartTime { get; }

        TimeSpan Period { get; }

        List<IDataPointBucket> GetBuckets();
    }

    public class DataPointBucket : IDataPointBucket
    {
        public DateTime Time { get; set; }

        public int Index { get; set; }

        public float LatencyMinimum { get; set; }

        public float AverageLatency { get; set; }

        public float LatencyMaximum { get; set; }

        public float Jitter { get; set; }

        public int LatencyCount { get; set; }

        public int LostPacketCount { get; set; }

        public double LostPacketPc { get; set; }

        /// <summary>
        /// Fills a bucket from samples in time order; jitter is left at zero unless asked for.
        /// </summary>
        public static DataPointBucket FromSamples(DateTime time, int index, IReadOnlyList<Sample> samples, bool includeJitter)
        {
            DataPointBucket bucket = new DataPointBucket { Time = time, Index = index };
            // Sums are kept in double so that many float latencies add up with less rounding.
            double sum = 0, jitterSum = 0;
            // previous is read only after a first reply, so its starting zero never enters the
            // jitter.
            float previous = 0;
            int jitterCount = 0;

            foreach (Sample sample in samples)
            {
                // Lost samples are counted but do not break the reply chain: replies of 10, a
                // loss, then 14 give a jitter of 4.
                if (sample.Lost)
                {
                    bucket.LostPacketCount++;
                    continue;
                }

                // The first reply sets both min and max, so the zero defaults never win a
                // comparison.
                if (bucket.LatencyCount == 0)
                {
                    bucket.LatencyMinimum = sample.Latency;
                    bucket.LatencyMaximum = sample.Latency;
                }
                else
                {
                    bucket.LatencyMinimum = Math.Min(bucket.LatencyMinimum, sample.Latency);
                    bucket.LatencyMaximum = Math.Max(bucket.LatencyMaximum, sample.Latency);
                    // Example: replies of 10, 14 and 11 give differences of 4 and 3, so the jitter
                    // is 3.5.
                    jitterSum += Math.Abs(sample.Latency - previous);
                    jitterCount++;
                }

                previous = sample.Latency;
                sum += sample.Latency;
                bucket.LatencyCount++;
            }

            // With no replies, min, average and max stay 0.
            if (bucket.LatencyCount > 0)
                bucket.AverageLatency = (float)(sum / bucket.LatencyCount);
            if (includeJitter && jitterCount > 0)
                bucket.Jitter = (float)(jitterSum / jitterCount);
            // Loss is a share of all samples: 1 lost out of 4 gives 25.
            int total = bucket.LatencyCount + bucket.LostPacketCount;
            if (total > 0)
                bucket.LostPacketPc = bucket.LostPacketCount * 100.0 / total;
            return bucket;
        }
    }

    public class DataPointBuckets : IDataPointBuckets
    {
        /// <summary>
        /// This is the caller's list itself, not a copy.
        /// </summary>
        readonly List<IDataPointBucket> _Buckets;

        public DataPointBuckets(int hostID, DateTime startTime, TimeSpan period, List<IDataPointBucket> buckets)
        {
            HostID = hostID;
            StartTime = startTime;
            Period = period;
            _Buckets = buckets;
        }

        public int HostID { get; }

        public DateTime StartTime { get; }

        public TimeSpan Period { get; }

        public List<IDataPointBucket> GetBuckets()
        {
            // Callers get a new list, but the bucket objects in it are shared.
            return new List<IDataPointBucket>(_Buckets);
        }

        /// <summary>
        /// Splits the samples (in time order) into periods from start to end; a sample at end falls
        /// in the last period. Buckets without any sample are left out unless includeEmpty.
        /// </summary>
        public static DataPointBuckets Build(int hostID, IReadOnlyList<Sample> samples, DateTime start, DateTime end, TimeSpan period, bool includeJitter, bool includeEmpty)
        {
            // A zero or negative period would break the division below.
            if (period <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(period));

            // An end before start clamps to a span of 0, which still yields one bucket.
            long span = Math.Max(0, (end - start).Ticks);
            // Ceiling division with a minimum of one: a 10-minute span with 3-minute periods gives
            // 4 buckets.
            int count = (int)Math.Max(1, (span + period.Ticks - 1) / period.Ticks);
            List<Sample>[] groups = new List<Sample>[count];

            foreach (Sample sample in samples)
            {
                // Both ends are inclusive.
                if (sample.Time < start || sample.Time > end)
                    continue;
                // A sample exactly at end is clamped into the last bucket. With a span of 10 and a
                // period of 5, count is 2 and the offset 10/5 = 2 becomes 1.
                int index = (int)Math.Min(count - 1, (sample.Time - start).Ticks / period.Ticks);
                (groups[index] ?? (groups[index] = new List<Sample>())).Add(sample);
            }

            List<IDataPointBucket> buckets = new List<IDataPointBucket>();
            for (int i = 0; i < count; i++)
            {
                if (groups[i] == null && !includeEmpty)
                    continue;
                // Each bucket's time comes from its index, not from its samples. An empty group
                // gets an empty array, so all of its values stay zero.
                buckets.Add(DataPointBucket.FromSamples(start + TimeSpan.FromTicks(period.Ticks * i), i, (IReadOnlyList<Sample>)groups[i] ?? new Sample[0], includeJitter));
            }

            return new DataPointBuckets(hostID, start, period, buckets);
        }
    }
}
