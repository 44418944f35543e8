namespace SharedWebAPI.Models {
    /// <summary>
    /// A packet type that a configuration can send, as the settings page lists it.
    /// </summary>
    public class PacketGenInfoDTO {
    }

    /// <summary>
    /// A network interface of this machine, as the settings page lists it.
    /// </summary>
    public class NetworkInterfaceDataDTO {
    }
}
