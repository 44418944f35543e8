/*
 * Settable implementations of the event-argument interfaces; the collector fills them with object
 * initializers and passes each instance to its handlers.
 */
using System;
using System.Net;

namespace Seldevel.Controller
{
    /// <summary>
    /// One instance for each host and round; the target's instance goes both to the host's event
    /// and to the collector's TraceHop.
    /// </summary>
    public class TraceEventArgs : ITraceEventArgs
    {
        public string CollectorID { get; set; }

        public int HostID { get; set; }

        public int HopNumber { get; set; }

        public DateTime Time { get; set; }

        public float Latency { get; set; }

        public bool Lost { get; set; }
    }

    public class HostNameResolutionArgs : IHostNameResolutionArgs
    {
        public string CollectorID { get; set; }

        public int HostID { get; set; }

        /// <summary>
        /// The resolved DNS name, or the host's PreferredName after a rename.
        /// </summary>
        public string Name { get; set; }

        public IPAddress Address { get; set; }
    }

    public class CollectorStatusEventArgs : ICollectorStatusEventArgs
    {
        public CollectorAction Action { get; set; }

        public string CollectorID { get; set; }

        public CollectorStatus Status { get; set; }
    }

    public class TargetHostChangedArgs : ITargetHostChangedArgs
    {
        public string CollectorID { get; set; }

        /// <summary>
        /// The collector fills this with TargetHostID.
        /// </summary>
        public int HostID { get; set; }

        public IPAddress Address { get; set; }
    }

    public class ConfigurationChangedArgs : IConfigurationChangedArgs
    {
        public string CollectorID { get; set; }

        public string ConfigID { get; set; }
    }

    public class TraceIntervalChangedArgs : ITraceIntervalChangedArgs
    {
        public string CollectorID { get; set; }

        public TimeSpan Interval { get; set; }
    }
}
