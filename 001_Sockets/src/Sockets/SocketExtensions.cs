/*
 * Helpers for picking an interface address of one family and for padding byte arrays with spaces
 * to a fixed width.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Sockets
{
    public static class SocketExtensions
    {
        public static IPAddress GetAddressOfFamily(this NetworkInterface networkInterface, AddressFamily family)
        {
            // Skips IPv6 link-local addresses; FirstOrDefault returns null when the interface has
            // no matching unicast address.
            IEnumerable<IPAddress> addresses = from address in networkInterface.GetIPProperties().UnicastAddresses.Select((UnicastIPAddressInformation info) => info.Address)
                                               where address.AddressFamily == family && !address.IsIPv6LinkLocal
                                               select address;
            return addresses.FirstOrDefault();
        }
        public static byte[] PadWithSpaces(int length, byte[] source)
        {
            if (length < 1)
            {
                return new byte[0];
            }
            byte[] array = new byte[length];
            // Copies up to length bytes, truncating a longer source and filling the rest with 32,
            // the ASCII space, so length 5 and {65, 66} give {65, 66, 32, 32, 32}.
            for (int i = 0; i < length; i++)
            {
                if (source.Length > i)
                {
                    array[i] = source[i];
                }
                else
                {
                    array[i] = 32;
                }
            }
            return array;
        }
    }
}
