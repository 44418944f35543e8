/*
 * Names web table columns, numbered implicitly from Hop = 0 to RouteLength = 12, so reordering the
 * members changes their values.
 */
namespace SharedWebAPI.Models
{
    public enum WebColumnType
    {
        Hop,
        ErrCount,
        PacketLoss,
        IPAddress,
        DNSName,
        Avg,
        Min,
        Max,
        Cur,
        Graph,
        User,
        Agent,
        RouteLength
    } ;
}
