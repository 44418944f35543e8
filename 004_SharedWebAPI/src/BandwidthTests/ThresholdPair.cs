namespace BandwidthTests
{
    /// <summary>
    /// A bound and the value that applies below it, as the latency profiles list them.
    /// </summary>
    public class ThresholdPair<TFirst, TSecond>
    {
        readonly TFirst _First;
        readonly TSecond _Second;

        public ThresholdPair(TFirst bytesInM, TSecond percentOfMax)
        {
            _First = bytesInM;
            _Second = percentOfMax;
        }

        public TFirst GetFirst()
        {
            return _First;
        }

        public TSecond GetSecond()
        {
            return _Second;
        }
    }

    /// <summary>
    /// Which of a host's stats a result shows: every stat, those a target's service is judged by
    /// (loss, average latency, jitter), or the mean figures only (average latency and loss).
    /// </summary>
    public enum HopScope
    {
        Default,
        Target,
        Mean
    }
}
