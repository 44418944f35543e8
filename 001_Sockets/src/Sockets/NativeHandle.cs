/*
 * Declares raw native-memory structs and an endpoint interface; reading the pointer fields of
 * either struct requires an unsafe context.
 */
namespace Sockets
{
    public struct NativePointer
    {
        public unsafe void* Address;
        public int Index;
    }

    public struct NativeHandle
    {
        public unsafe void* Pointer;
        public uint Length;
        /// <summary>
        /// Header points to a NativePointer, so the two structs are linked by address, not nested
        /// by value.
        /// </summary>
        public unsafe NativePointer* Header;
        public int Flags;
        /// <summary>
        /// Handle is a native-sized integer, so its width follows the process: 4 bytes in a 32-bit
        /// process and 8 in a 64-bit one.
        /// </summary>
        public nint Handle;
        public int Offset;
        public int Count;
    }

    public interface IEndpoint
    {
        System.Net.IPAddress Address();

        ushort Port();
    }
}
