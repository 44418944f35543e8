namespace Seldevel.Model
{
    public interface IHost
    {
        int HostID { get; }
    }

    public interface IHostEvents
    {
        event Seldevel.Controller.HostNameResolutionDelegate HostNameChanged;

        event Seldevel.Controller.TraceEventDelegate TraceHop;
    }
}
