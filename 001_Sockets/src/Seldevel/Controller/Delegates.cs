/*
 * Declares the callback signatures, enums and event-argument interfaces through which collectors
 * and summaries report rounds, names, status and setting changes. The summary-level trace callback
 * passes the session ID alongside the arguments, while collector-level callbacks carry the
 * collector ID inside them.
 */
using System;
using System.Net;
using Requests;

namespace Seldevel.Controller
{
    /// <summary>
    /// Used for summary trace events; the session ID is the ID of the collector that took the
    /// sample.
    /// </summary>
    public delegate void CollectorEventDelegate(string sessionId, ITraceEventArgs e);

    public delegate void TraceEventDelegate(ITraceEventArgs e);

    public delegate void HostNameResolutionDelegate(IHostNameResolutionArgs e);

    public delegate void CollectorStatusEventDelegate(ICollectorStatusEventArgs e);

    public delegate void TargetHostChangedDelegate(ITargetHostChangedArgs e);

    public delegate void ConfigurationChangedDelegate(IConfigurationChangedArgs e);

    public delegate void TraceIntervalChangedDelegate(ITraceIntervalChangedArgs e);

    public delegate void SummaryItemsChangedDelegate(DataChange change);

    public delegate void SummaryNameChangedDelegate(string sessionId, string name);

    public enum CollectorAction
    {
        Started,
        Paused,
        Closed
    }

    /// <summary>
    /// AllHops traces every hop up to the target; FinalHopOnly probes the target alone.
    /// </summary>
    public enum CollectorMode
    {
        AllHops,
        FinalHopOnly
    }

    /// <summary>
    /// A collector starts only from Paused and pauses only from Running; Closed is final.
    /// </summary>
    public enum CollectorStatus
    {
        Running,
        Paused,
        Closed
    }

    /// <summary>
    /// One sample of one host, taken in the round that started at Time (UTC).
    /// </summary>
    public interface ITraceEventArgs
    {
        string CollectorID { get; }

        int HostID { get; }

        /// <summary>
        /// The host's hop number after the round's route update.
        /// </summary>
        int HopNumber { get; }

        DateTime Time { get; }

        /// <summary>
        /// The round-trip time of the reply, 0 when Lost is true.
        /// </summary>
        float Latency { get; }

        bool Lost { get; }
    }

    public interface IHostNameResolutionArgs
    {
        string CollectorID { get; }

        int HostID { get; }

        string Name { get; }

        IPAddress Address { get; }
    }

    public interface ICollectorStatusEventArgs
    {
        CollectorAction Action { get; }

        string CollectorID { get; }

        CollectorStatus Status { get; }
    }

    public interface ITargetHostChangedArgs
    {
        string CollectorID { get; }

        int HostID { get; }

        /// <summary>
        /// The target's new address after its name was resolved again.
        /// </summary>
        IPAddress Address { get; }
    }

    public interface IConfigurationChangedArgs
    {
        string CollectorID { get; }

        string ConfigID { get; }
    }

    public interface ITraceIntervalChangedArgs
    {
        string CollectorID { get; }

        TimeSpan Interval { get; }
    }

    public interface ISidekickCommandCompletedArgs
    {
    }

    public interface ICloudConnectAccountUpdatedDelegateArgs
    {
    }

    public class SessionInfo
    {
    }
}
