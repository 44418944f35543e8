/*
 * Declares a packet generator that sends batches of packet requests and offers start,
 * ensure-started and stop controls.
 */
namespace Seldevel.PacketGenerator
{
    public interface IPacketGenerator
    {
        /// <summary>
        /// Because the parameter uses params, callers can pass one request, several requests, or an
        /// existing array.
        /// </summary>
        void SendPackets(params PacketInformation[] packetRequests);

        void Start();

        void EnsureStarted();

        void Stop();
    }
}
