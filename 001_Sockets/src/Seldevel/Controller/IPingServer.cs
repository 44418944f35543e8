using System.Threading.Tasks;
using Seldevel.Model;

namespace Seldevel.Controller
{
    public interface IPingServer
    {
        event CollectorStatusEventDelegate CollectionStatusEvent;

        string GetDefaultConfigID();

        string[] GetRunningCollectorsIDs();

        ICollector GetCollectorByID(string collectorID);

        Task<ICollector> GetCollectorByIDAsync(string collectorID);

        string GetCollectorIDBySessionID(string sessionID);
    }

    public interface ICollector
    {
        event CollectorStatusEventDelegate StatusChanged;

        event TargetHostChangedDelegate TargetHostChanged;

        event ConfigurationChangedDelegate ConfigurationChanged;

        event TraceIntervalChangedDelegate TraceIntervalChanged;

        string CollectorID { get; }

        IHost TargetHost { get; }

        IHost GetHost(int hostID);

        IHostEvents GetHostEvents(int hostID);
    }

    public interface ISummary
    {
        string ContractID { get; set; }
    }

    public interface ISummaryItem
    {
        string CollectorID { get; }

        int HostID { get; }
    }
}
