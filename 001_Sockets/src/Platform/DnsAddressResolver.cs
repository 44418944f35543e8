/*
 * Maps host names to addresses and addresses back to names using System.Net.Dns, keeping only the
 * requested address family.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Platform
{
    /// <summary>
    /// Resolves through System.Net.Dns. ResolveHosts gives the host name, followed by its aliases
    /// when includeAliases is set; an address without a name gives none.
    /// </summary>
    public class DnsAddressResolver : IAddressResolver
    {
        public IPAddress[] ResolveAddresses(string hostName, AddressFamily addressFamily)
        {
            // An address literal is used as is, with no DNS query.
            IPAddress[] addresses = IPAddress.TryParse(hostName, out IPAddress literal) ? new[] { literal } : Dns.GetHostAddresses(hostName);
            // Unspecified keeps every address; a family with no matches gives an empty array.
            return addresses.Where(a => addressFamily == AddressFamily.Unspecified || a.AddressFamily == addressFamily).ToArray();
        }

        public string[] ResolveHosts(IPAddress address, bool includeAliases)
        {
            IPHostEntry entry;
            try
            {
                entry = Dns.GetHostEntry(address);
            }
            catch (SocketException)
            {
                // A failed reverse lookup gives an empty array instead of an exception.
                return new string[0];
            }

            List<string> names = new List<string>();
            // A host name that only repeats the address text is not counted.
            if (!string.IsNullOrEmpty(entry.HostName) && entry.HostName != address.ToString())
                names.Add(entry.HostName);
            if (includeAliases)
                names.AddRange(entry.Aliases.Where(a => !names.Contains(a)));
            return names.ToArray();
        }
    }
}
