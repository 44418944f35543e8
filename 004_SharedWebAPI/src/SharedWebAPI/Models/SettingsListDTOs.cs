namespace SharedWebAPI.Models {
    /// <summary>
    /// A packet type that a configuration can send, as the settings page lists it.
    /// </summary>
    public class PacketGenInfoDTO {
        public string ID { get; set; }
        public string Name { get; set; }
        public Seldevel.PacketGenerator.GenericPacketType GenericPacketType { get; set; }
        public Seldevel.Licensing.LicenseStatusMode RequiredLicenseMode { get; set; }
    }

    /// <summary>
    /// A network interface of this machine, as the settings page lists it.
    /// </summary>
    public class NetworkInterfaceDataDTO {
        public string ID { get; set; }
        public string Name { get; set; }
    }
}
