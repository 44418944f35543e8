/*
 * Declares two-way name resolution: from a host name to addresses within one address family, and
 * from an address back to host names, optionally with aliases.
 */
using System.Net;
using System.Net.Sockets;

namespace Platform
{
    public interface IAddressResolver
    {
        System.Net.IPAddress[] ResolveAddresses(string hostName, System.Net.Sockets.AddressFamily addressFamily);

        string[] ResolveHosts(System.Net.IPAddress address, bool includeAliases);
    }
}
