/*
 * Resolves an IP address to host names by handing it, with the alias flag, to an address resolver
 * that is given or created here.
 */
using System.Net;
using Platform;

namespace Sockets
{
    /// <summary>
    /// Names of an address, through the platform's address resolver.
    /// </summary>
    public class DnsResolver : IResolver
    {
        readonly IAddressResolver _Resolver;

        public DnsResolver(IAddressResolver resolver = null)
        {
            // A null argument falls back to a new DnsAddressResolver, so _Resolver is never null
            // afterwards.
            _Resolver = resolver ?? new DnsAddressResolver();
        }

        public string[] Resolve(IPAddress address, bool includeAliases)
        {
            return _Resolver.ResolveHosts(address, includeAliases);
        }

        /// <summary>
        /// Holds nothing to release; the resolver is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
