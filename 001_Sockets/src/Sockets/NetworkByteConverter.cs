using System.Net;

namespace Sockets
{
    /// <summary>
    /// Converts host values to network byte order.
    /// </summary>
    public static class NetworkByteConverter
    {
        public static uint HostToNetworkOrder(uint value)
        {
            return (uint)IPAddress.HostToNetworkOrder((int)value);
        }

        /// <summary>
        /// The low 16 bits of the value as two bytes, most significant first.
        /// </summary>
        public static byte[] ToNetworkOrderBytes(int value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }
    }
}
