using System.Net;
using System.Net.NetworkInformation;

namespace Sockets
{
    /// <summary>
    /// The answer to one probe: Success when the destination replied, TtlExpired when a router on
    /// the way did (Address is the one that answered), anything else when nothing came back.
    /// </summary>
    public class ProbeResult
    {
        public IPStatus Status { get; set; }

        public IPAddress Address { get; set; }

        /// <summary>
        /// Milliseconds from sending to the reply.
        /// </summary>
        public double RoundTripTime { get; set; }

        public byte Ttl { get; set; }
    }
}
