namespace Seldevel.PacketGenerator
{
    public class PacketInformation
    {
    }

    public class PacketGenInfo
    {
    }

    public interface IPacketGeneratorSettings
    {
    }
}
