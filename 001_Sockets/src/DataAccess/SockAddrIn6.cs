/*
 * Lays out an IPv6 socket address as a sequential struct for native marshalling, built from an
 * IPAddress or IPEndPoint and read back as an address and a port. The port is stored as two bytes,
 * and the scope id passes through NetworkByteConverter.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Sockets;

namespace DataAccess
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SockAddrIn6: Sockets.IEndpoint
    {
        public short Family;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] PortBytes;

        public uint FlowInfo;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] AddressBytes;

        public uint ScopeId;

        /// <summary>
        /// Marshalled size of the layout, with the fixed arrays counted by their SizeConst: 2 + 2 +
        /// 4 + 16 + 4 = 28 bytes.
        /// </summary>
        public static int SizeInBytes = Marshal.SizeOf(typeof(SockAddrIn6));

        public SockAddrIn6(IPAddress address)
        {
	        Family = (short)AddressFamily.InterNetworkV6;
	        // The port stays zero unless the IPEndPoint constructor overwrites it.
	        PortBytes = new byte[2];
	        FlowInfo = 0u;
	        AddressBytes = address.GetAddressBytes();
	        // An IPv4 address gives 4 bytes and is rejected here.
	        if (AddressBytes.Length != 16)
	        {
		        throw new Exception(string.Format(StringResources.Nw(), AddressBytes.Length, StringResources.Nx()));
	        }
	        ScopeId = NetworkByteConverter.HostToNetworkOrder((uint)address.ScopeId);
        }

        public SockAddrIn6(IPEndPoint endPoint): this(endPoint.Address)
        {
	        PortBytes = NetworkByteConverter.ToNetworkOrderBytes(endPoint.Port);
        }

        public IPAddress Address()
        {
            return new IPAddress(AddressBytes);
        }

        public ushort Port()
        {
            // Swapping the bytes reads PortBytes as big-endian on a little-endian host, so {0x1F,
            // 0x90} gives 8080.
            return BitConverter.ToUInt16(new byte[2] { this.PortBytes[1], this.PortBytes[0] }, 0);
        }
    }
}
