using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Sockets
{
    /// <summary>
    /// Sends ICMP echo requests through System.Net.NetworkInformation.Ping. The Ping class picks the
    /// source address and type of service itself, so those arguments are not used.
    /// </summary>
    public class PingProbeSender : IProbeSender
    {
        public async Task<ProbeResult> ProbeAsync(IPAddress source, IPAddress destination, byte ttl, byte typeOfService, int timeout, byte[] payload, CancellationToken cancellationToken)
        {
            using (Ping ping = new Ping())
            {
                Stopwatch watch = Stopwatch.StartNew();
                PingReply reply = await ping.SendPingAsync(destination, TimeSpan.FromMilliseconds(timeout), payload ?? new byte[32], new PingOptions(Math.Max((byte)1, ttl), false), cancellationToken).ConfigureAwait(false);
                watch.Stop();

                // The reply's own time is whole milliseconds; a quicker reply is timed here.
                return new ProbeResult
                {
                    Status = reply.Status,
                    Address = reply.Status == IPStatus.Success || reply.Status == IPStatus.TtlExpired ? reply.Address : null,
                    RoundTripTime = reply.RoundtripTime > 0 ? reply.RoundtripTime : watch.Elapsed.TotalMilliseconds,
                    Ttl = ttl
                };
            }
        }

        public void Dispose()
        {
        }
    }
}
