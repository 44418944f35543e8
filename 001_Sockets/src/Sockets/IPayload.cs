/*
 * Declares a tagged payload whose bytes are read and replaced through a pair of get and set
 * methods.
 */
namespace Sockets
{
    public interface IPayload
    {
        byte[] GetData();

        void SetData(byte[] data);

        string Tag { get; }
    }
}
