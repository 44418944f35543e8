using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Seldevel.Settings
{
    /// <summary>
    /// The client's side of the named configurations: how each one is displayed.
    /// </summary>
    public class ClientSettings
    {
        public List<ClientConfiguration> Configurations { get; set; } = new List<ClientConfiguration>();
    }

    /// <summary>
    /// The server's settings: its named configurations and the one a new trace takes when it names
    /// none.
    /// </summary>
    public class ServerSettings
    {
        public string DefaultConfigID { get; set; }

        public List<ServerConfiguration> Configurations { get; set; } = new List<ServerConfiguration>();

        public ServerConfiguration GetConfiguration(string id)
        {
            return Configurations.FirstOrDefault(c => c.ID == id);
        }
    }

    /// <summary>
    /// A named configuration as the server traces with it; PacketTypeID names one of the packet
    /// types (PacketGenInfo.GetPacketTypes).
    /// </summary>
    public class ServerConfiguration : BaseConfiguration
    {
        public string PacketTypeID { get; set; }
    }

    /// <summary>
    /// A named configuration as the client shows it. Shared comes from the server configuration
    /// of the same ID, so the display reads the server's latency levels.
    /// </summary>
    public class ClientConfiguration : BaseConfiguration
    {
        public ClientConfiguration()
            : this(new SharedConfiguration())
        { }

        public ClientConfiguration(SharedConfiguration shared)
        {
            Shared = shared;
            DisplaySettings = new DisplaySettings { BaseConfiguration = this };
        }

        public DisplaySettings DisplaySettings { get; set; }
    }

    public class GeneralSettings
    {
    }

    /// <summary>
    /// The latency levels are read through BaseConfiguration, so they always show the
    /// configuration the display belongs to.
    /// </summary>
    public class DisplaySettings
    {
        /// <summary>
        /// Points back at the configuration, so it is not written with the settings.
        /// </summary>
        [JsonIgnore]
        public BaseConfiguration BaseConfiguration { get; set; }

        /// <summary>
        /// The top of the latency graph in milliseconds; 0 lets the graph scale itself.
        /// </summary>
        public int ScaleSampleTimesMS { get; set; }

        [JsonIgnore]
        public int LatencyLevelWarn => BaseConfiguration?.Shared?.LatencyLevelWarn ?? 0;

        [JsonIgnore]
        public int LatencyLevelCritical => BaseConfiguration?.Shared?.LatencyLevelCritical ?? 0;
    }

    public class LayoutInfo
    {
    }
}
