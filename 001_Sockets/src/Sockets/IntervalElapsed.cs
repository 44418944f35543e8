/*
 * Declares a callback that reports an elapsed interval, a completion flag and a timestamp.
 */
using System;

namespace Sockets
{
    public delegate void IntervalElapsed(System.TimeSpan interval, bool completed, System.DateTime timestamp);
}
