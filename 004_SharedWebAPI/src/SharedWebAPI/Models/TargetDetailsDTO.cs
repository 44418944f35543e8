/*
 * Adds one target's description, IP address, DNS name, host id, running and new switches, trace
 * interval and first and latest sample times to the grid details. It also holds the id of the hub
 * sentinel linked to the target.
 */
using System;

namespace SharedWebAPI.Models {
    public class TargetDetailsDTO : GridDetailsDTO {
        public string TargetDescription { get; set; }
        public string TargetIPAddress { get; set; }
        public string TargetDNSName { get; set; }
        public string TargetHostID { get; set; }
        public bool IsRunning { get; set; }
        public bool IsNew { get; set; }
        public double TraceInterval { get; set; }
        public DateTime FirstSample { get; set; }
        public DateTime LatestSample { get; set; }
        public long HubSentinelID { get; set; }
    }
}
