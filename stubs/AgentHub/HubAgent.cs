// Stand-in for the hub server that commands an account's remote agents (sentinels): what the hub
// knows of one agent.
using System;
using System.Collections.Generic;

namespace AgentHub
{
    public class HubAgent
    {
        public long ID { get; set; }
        public string UniqueID { get; set; }
        public string Name { get; set; }
        public string SecurityKey { get; set; }
        /// <summary>
        /// The ID of the link the agent's installer is downloaded with.
        /// </summary>
        public string ConfigLinkID { get; set; }
        public bool Configured { get; set; }
        public bool IsOnline { get; set; }
        public DateTime LastMessageDateTime { get; set; }
        public string MachineName { get; set; }
        public string MachineID { get; set; }
        public int Platform { get; set; }
        public string Version { get; set; }
        public string TargetVersion { get; set; }
        public bool ServiceRunning { get; set; }
        public string ClientDetails { get; set; }
        public int TotalSessions { get; set; }
        public int Connections { get; set; }
        public bool Deleted { get; set; }
        public bool Uninstalled { get; set; }
        /// <summary>
        /// Messages the hub was told to send to the agent, oldest first.
        /// </summary>
        public List<string> Messages { get; set; } = new List<string>();
    }
}
