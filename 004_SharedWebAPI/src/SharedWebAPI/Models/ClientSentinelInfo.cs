using System;

namespace SharedWebAPI.Models {
    /// <summary>
    /// A remote agent as this server knows it.
    /// </summary>
    public class ClientSentinelInfo {
        public string Name { get; set; }
        public long ID { get; set; }
        public string UniqueID { get; set; }
        public bool IsOnline { get; set; }
        public int OpenSessions { get; set; }
        public int TotalSessions { get; set; }
        public string SecurityKey { get; set; }
        public bool Configured { get; set; }
        public string MachineName { get; set; }
        public DateTime LastMessageDateTime { get; set; }
        public string MachineID { get; set; }
        public int Platform { get; set; }
        public string Version { get; set; }
        public string TargetVersion { get; set; }
        public bool ServiceRunning { get; set; }
        public string ClientDetails { get; set; }
    }
}
