/*
 * Declares a disposable sender that asynchronously probes from a source address to a destination
 * address. Each probe is shaped by a TTL, type of service, timeout and payload, and can be
 * cancelled.
 */
using System;

namespace Sockets
{
    public interface IProbeSender : System.IDisposable
    {
        /// <summary>
        /// TTL and type of service are single bytes, matching the one-byte fields of an IPv4
        /// header.
        /// </summary>
        System.Threading.Tasks.Task<ProbeResult> ProbeAsync(System.Net.IPAddress source, System.Net.IPAddress destination, byte ttl, byte typeOfService, int timeout, byte[] payload, System.Threading.CancellationToken cancellationToken);
    }
}
