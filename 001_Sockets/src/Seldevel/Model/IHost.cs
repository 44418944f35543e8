using System.Collections.Generic;
using System.Net;

namespace Seldevel.Model
{
    /// <summary>
    /// One host of a trace: the target, or the hop that answered at HopNumber. A hop that never
    /// answered is a host without an address (IsEmpty).
    /// </summary>
    public interface IHost
    {
        int HostID { get; }

        int HopNumber { get; }

        string CollectorID { get; }

        IPAddress IPAddress { get; }

        string DnsName { get; }

        string CustomName { get; }

        /// <summary>
        /// The custom name, else the DNS name, else the address.
        /// </summary>
        string PreferredName { get; }

        string FullDisplayName { get; }

        bool IsTarget { get; }

        IReadOnlyDictionary<string, string> CustomValues { get; }

        bool IsEmpty();
    }

    public interface IHostEvents
    {
        event Seldevel.Controller.HostNameResolutionDelegate HostNameChanged;

        event Seldevel.Controller.TraceEventDelegate TraceHop;
    }
}
