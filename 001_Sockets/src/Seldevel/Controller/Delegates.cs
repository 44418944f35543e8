using Requests;

namespace Seldevel.Controller
{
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

    public enum CollectorMode
    {
    }

    public interface ITraceEventArgs
    {
    }

    public interface IHostNameResolutionArgs
    {
    }

    public interface ICollectorStatusEventArgs
    {
        CollectorAction Action { get; }

        string CollectorID { get; }
    }

    public interface ITargetHostChangedArgs
    {
    }

    public interface IConfigurationChangedArgs
    {
    }

    public interface ITraceIntervalChangedArgs
    {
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
