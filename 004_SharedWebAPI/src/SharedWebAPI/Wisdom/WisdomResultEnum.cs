/*
 * Enumerates wisdom test outcomes, with codes grouped by range: 0–4 for general states, 100–103
 * for firewall and LAN, 500–503 for WAN and 1000–1002 for the target.
 */
namespace SharedWebAPI.Wisdom
{
    using System;

    public enum WisdomResultEnum
    {
        Pending = 0,
        Pass = 1,
        NotRelevant = 2,
        /// <summary>
        /// Fail is obsolete, so code that names it gets a warning, but the value 3 can still appear
        /// when stored or received numbers are cast back.
        /// </summary>
        [Obsolete]
        Fail = 3,
        NoInsightsIdentified = 4,
        Fail_Firewall_OutboundEchoRequestsBlocked = 100,
        Fail_Firewall_InboundEchoAndTimeExpiredResponsesBlocked = 101,
        Fail_Firewall_InboundTimeExpiredResponsePackets = 102,
        Fail_LAN_SustainedBandwidthSaturation = 103,
        Fail_WAN_SustainedPacketLossFound = 500,
        Fail_WAN_SustainedBandwidthSaturation = 501,
        Fail_WAN_SustainedBandwidthSaturation_LAN_Network_Border = 502,
        Fail_WAN_SustainedBandwidthSaturation_LAN_ISP_Border = 503,
        Fail_Target_NotReachable = 1000,
        Fail_Target_SustainedLatencyVariability = 1001,
        Fail_Target_SustainedPoorQualityOfService = 1002
    }
}
