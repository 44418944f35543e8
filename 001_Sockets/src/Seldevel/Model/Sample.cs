using System;

namespace Seldevel.Model
{
    /// <summary>
    /// One probe of one host: the round's time (UTC) and the reply's latency in milliseconds, or
    /// Lost when no reply came.
    /// </summary>
    public struct Sample
    {
        public Sample(DateTime time, float latency, bool lost)
        {
            Time = time;
            Latency = lost ? 0 : latency;
            Lost = lost;
        }

        public DateTime Time { get; }

        public float Latency { get; }

        public bool Lost { get; }
    }
}
