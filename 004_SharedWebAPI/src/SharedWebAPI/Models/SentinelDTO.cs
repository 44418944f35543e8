/*
 * Builds a flat, serializable view of a sentinel from either a SentinelInfo or a
 * ClientSentinelInfo. Both constructors copy the same fields one to one. The only conversion turns
 * the last message time into a Unix timestamp through UnixTimeConverter. The parameterless
 * constructor leaves every property at its default, so callers can fill the object property by
 * property.
 */
using MagHubShared.Data_Transfer_Objects;
using Seldevel.Controller;

namespace SharedWebAPI.Models {
    public class SentinelDTO {
        public SentinelDTO() {
        }

        /// <summary>
        /// Copies each SentinelInfo field straight across; only LastMessageDateTime changes form,
        /// becoming LastMessageUnixTime.
        /// </summary>
        public SentinelDTO(SentinelInfo info) {
            Configured = info.Configured;
            Name = info.Name;
            ID = info.ID;
            UniqueID = info.UniqueID;
            IsOnline = info.IsOnline;
            OpenSessions = info.OpenSessions;
            TotalSessions = info.TotalSessions;
            SecurityKey = info.SecurityKey;
            Configured = info.Configured;
            MachineName = info.MachineName;
            // Turns the DateTime into a numeric Unix timestamp, so clients get a plain number
            // instead of a date value.
            LastMessageUnixTime = UnixTimeConverter.UnixTimeStamp(info.LastMessageDateTime);
            MachineID = info.MachineID;
            Platform = info.Platform;
            Version = info.Version;
            TargetVersion = info.TargetVersion;
            ServiceRunning = info.ServiceRunning;
            ClientDetails = info.ClientDetails;
        }

        /// <summary>
        /// Mirrors the SentinelInfo constructor field for field for the client-side info type. A
        /// field added to one constructor needs the same line in the other, or the two sources will
        /// produce different DTOs.
        /// </summary>
        public SentinelDTO(ClientSentinelInfo info) {
            Configured = info.Configured;
            Name = info.Name;
            ID = info.ID;
            UniqueID = info.UniqueID;
            IsOnline = info.IsOnline;
            OpenSessions = info.OpenSessions;
            TotalSessions = info.TotalSessions;
            SecurityKey = info.SecurityKey;
            Configured = info.Configured;
            MachineName = info.MachineName;
            LastMessageUnixTime = UnixTimeConverter.UnixTimeStamp(info.LastMessageDateTime);
            MachineID = info.MachineID;
            Platform = info.Platform;
            Version = info.Version;
            TargetVersion = info.TargetVersion;
            ServiceRunning = info.ServiceRunning;
            ClientDetails = info.ClientDetails;
        }

        public string Name { get; set; }
        public long ID { get; set; }
        public string UniqueID { get; set; }
        public bool IsOnline { get; set; }
        public int OpenSessions { get; set; }
        public int TotalSessions { get; set; }
        public string SecurityKey { get; set; }
        public bool Configured { get; set; }
        /// <summary>
        /// Set only from LastMessageDateTime through UnixTimeConverter.UnixTimeStamp; there is no
        /// DateTime property alongside it.
        /// </summary>
        public long LastMessageUnixTime { get; set; }
        public string MachineID { get; set; }
        public int Platform { get; set; }
        public string Version { get; set; }
        public string TargetVersion { get; set; }
        public bool ServiceRunning { get; set; }
        public string MachineName { get; set; }
        public string ClientDetails { get; set; }
    }
}
