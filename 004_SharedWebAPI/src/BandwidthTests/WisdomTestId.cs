/*
 * Defines numeric ids for wisdom tests, grouped by category, and a three-value FeedbackKind enum.
 */
namespace BandwidthTests
{
    using Microsoft.AspNetCore.StaticFiles;

    /// <summary>
    /// Each category starts at a multiple of 100 and counts up from there: general 0–2, firewall
    /// 100, latency 200–209 and WAN 300–305.
    /// </summary>
    public enum WisdomTestId
    {
        GeneralTestA = 0,
        GeneralTestB,
        GeneralTestC,
        FirewallTestA = 100,
        LatencyTestA = 200,
        LatencyTestB,
        LatencyTestC,
        LatencyTestD,
        LatencyTestE,
        LatencyTestF,
        LatencyTestG,
        LatencyTestH,
        LatencyTestI,
        LatencyTestJ,
        WanTestA = 300,
        WanTestB,
        WanTestC,
        WanTestD,
        WanTestE,
        WanTestF,
    }

    public enum FeedbackKind
    {
        KindFirst = 0,
        KindSecond,
        KindThird = 2
    }
}
