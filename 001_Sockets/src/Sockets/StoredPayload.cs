/*
 * Declares three classes that have no members and so carry no data.
 */
namespace Sockets
{
    public class StoredPayload
    {
    }

    public class ItemData
    {
    }

    public class ItemRecord
    {
    }
}
