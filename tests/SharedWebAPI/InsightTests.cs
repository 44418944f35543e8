/*
 * Tests the insight rules against the engine's analysis of scripted routes. Each test builds a
 * fresh ScriptedNetwork from a list of router addresses and a script. The script takes a round and
 * a hop and returns that hop's reply time in milliseconds, or null for no reply. RunInsights then
 * returns one WisdomResult per WisdomTestId, and the test checks the result enum, the flagged hops
 * and segments, and the derived stats. The `Lost` helper turns repeating blocks of tenths into a
 * loss pattern, so each test can give hops different loss levels over time.
 */
using System.Collections.Generic;
using System.Linq;
using BandwidthTests;
using SharedWebAPI.Wisdom;
using Xunit;

#pragma warning disable 612

namespace Tests.SharedWebAPI
{
    /// <summary>
    /// Every insight test, run through the runner on traces of 127.0.0.1 by the real engine, over
    /// networks that the tests script: 15 s between rounds, so 120 rounds are 30 minutes.
    /// </summary>
    public class InsightTests
    {
        /// <summary>
        /// Router addresses for the scripted route. Hops are numbered from 1 and the target answers
        /// at the hop after the last router, so Home puts the target at hop 3 and Far puts it at
        /// hop 7.
        /// </summary>
        static readonly string[] Home = { "192.168.1.1", "198.51.100.1" };
        static readonly string[] Far = { "192.168.1.1", "198.51.100.1", "198.51.100.2", "198.51.100.3", "198.51.100.4", "198.51.100.5" };

        /// <summary>
        /// Whether the round's probe is lost when the loss runs through the tenths given, each for
        /// the number of rounds given; the first round of every ten is never lost.
        /// </summary>
        static bool Lost(int round, int[] tenths, int rounds) => round % 10 >= 1 && round % 10 <= tenths[round / rounds % tenths.Length];

        /// <summary>
        /// Each call builds a new network, so tests share no state. With the default of 120 rounds,
        /// Lost blocks of 20 rounds give six blocks. fromRound is passed to RunInsights, which lets
        /// a test keep the early rounds out of the analysed window.
        /// </summary>
        static Dictionary<WisdomTestId, WisdomResult> Run(string[] routers, System.Func<int, int, double?> script, int rounds = 120, bool includeDetails = false, int fromRound = 0)
        {
            return new ScriptedNetwork(routers, script, rounds).RunInsights(includeDetails, fromRound);
        }

        [Fact]
        public void CleanTracePassesOrIsNotRelevant()
        {
            // Every round, hop 1 answers in 1 ms, hop 2 in 5 ms and the target in 8 ms: no loss
            // and steady latency, the baseline every rule should accept.
            var r = Run(Home, (round, hop) => new[] { 1.0, 5, 8 }[hop - 1]);

            foreach (var id in new[] { WisdomTestId.FirewallTestA, WisdomTestId.LatencyTestC, WisdomTestId.LatencyTestD, WisdomTestId.LatencyTestB,
                WisdomTestId.LatencyTestF, WisdomTestId.LatencyTestJ, WisdomTestId.WanTestC, WisdomTestId.WanTestB, WisdomTestId.WanTestD, WisdomTestId.WanTestE })
                Assert.Equal(WisdomResultEnum.Pass, r[id].ResultEnum);
            // On the same clean trace these five rules report NotRelevant rather than Pass, so
            // both outcomes count as healthy here.
            foreach (var id in new[] { WisdomTestId.LatencyTestE, WisdomTestId.LatencyTestG, WisdomTestId.LatencyTestH, WisdomTestId.LatencyTestI, WisdomTestId.WanTestF })
                Assert.Equal(WisdomResultEnum.NotRelevant, r[id].ResultEnum);
            // When nothing is flagged, LatencyTestC and LatencyTestD leave WisdomHosts null rather
            // than empty, so a caller must check for null.
            Assert.Null(r[WisdomTestId.LatencyTestC].WisdomHosts);
            Assert.Null(r[WisdomTestId.LatencyTestD].WisdomHosts);
        }

        [Fact]
        public void RealTraceOfLoopbackReachesTheTarget()
        {
            // Unlike Run, no script and no routers are given, and only 40 rounds are run; the
            // loopback target is expected to answer, so the reachability and loss rules pass.
            var r = new ScriptedNetwork(new string[0], null, 40).RunInsights();

            foreach (var id in new[] { WisdomTestId.FirewallTestA, WisdomTestId.LatencyTestB, WisdomTestId.WanTestB, WisdomTestId.WanTestC })
                Assert.Equal(WisdomResultEnum.Pass, r[id].ResultEnum);
        }

        [Fact]
        public void SilentNetworkFailsTheReachabilityRules()
        {
            // With no routers and every reply null for 10 rounds, nothing ever answers.
            // FirewallTestA reads this as outbound echo requests being blocked, and WanTestB reads
            // it as the target being unreachable.
            var silent = Run(new string[0], (round, hop) => null, 10);
            Assert.Equal(WisdomResultEnum.Fail_Firewall_OutboundEchoRequestsBlocked, silent[WisdomTestId.FirewallTestA].ResultEnum);
            Assert.Equal(WisdomResultEnum.Fail, silent[WisdomTestId.LatencyTestB].ResultEnum);
            Assert.Equal("GetString93", silent[WisdomTestId.LatencyTestB].Title);
            Assert.Equal(WisdomResultEnum.Fail_Target_NotReachable, silent[WisdomTestId.WanTestB].ResultEnum);

            // The route is known from the first rounds, then nothing answers.
            var later = Run(Home, (round, hop) => round < 20 ? 5 : (double?)null, 40, fromRound: 20);
            // Unlike the silent run above, replies came back before the analysed window opens at
            // round 20. The same silence inside the window is therefore read as inbound replies
            // being blocked, not outbound requests.
            Assert.Equal(WisdomResultEnum.Fail_Firewall_InboundEchoAndTimeExpiredResponsesBlocked, later[WisdomTestId.FirewallTestA].ResultEnum);

            // Only the target answers: the routers' time-exceeded replies are blocked.
            var routersSilent = Run(Home, (round, hop) => hop == 3 ? 8 : (double?)null, 30);
            Assert.Equal(WisdomResultEnum.Fail_Firewall_InboundTimeExpiredResponsePackets, routersSilent[WisdomTestId.FirewallTestA].ResultEnum);
            var unreachable = routersSilent[WisdomTestId.LatencyTestC].WisdomHosts;
            // Hops 1 and 2 are both reported and both marked as red-herring loss, because their
            // silence never stops the target from answering.
            Assert.Equal(new[] { 1, 2 }, unreachable.Select(h => h.HopNumber));
            Assert.All(unreachable, h => Assert.True(h.RedHerringPacketLoss && h.Name == "GetString112"));
        }

        [Fact]
        public void LossFromTheSecondHopOnIsFoundAtThatHop()
        {
            // Hop 2, hop 3 and the target lose 10, 30, 20 and 40 % in turn, five minutes each.
            var r = Run(Far.Take(3).ToArray(), (round, hop) => hop >= 2 && Lost(round, new[] { 1, 3, 2, 4 }, 20) ? (double?)null : 5);

            foreach (var id in new[] { WisdomTestId.LatencyTestF, WisdomTestId.LatencyTestG })
            {
                Assert.Equal(WisdomResultEnum.Fail, r[id].ResultEnum);
                // Loss first appears at hop 2 and continues through the target, so both rules name
                // only that hop and carry per-segment stats for it.
                Assert.Equal(2, r[id].WisdomHosts.Single().HopNumber);
                Assert.NotEmpty(r[id].WisdomSegments.First().Segments.First().Stats);
            }
            Assert.Equal(WisdomResultEnum.Fail_WAN_SustainedPacketLossFound, r[WisdomTestId.LatencyTestH].ResultEnum);
            // The last host in LatencyTestH's list is hop 2, where the sustained loss begins.
            Assert.Equal(2, r[WisdomTestId.LatencyTestH].WisdomHosts.Last().HopNumber);

            var sustained = r[WisdomTestId.WanTestD];
            Assert.Equal(WisdomResultEnum.Fail_WAN_SustainedPacketLossFound, sustained.ResultEnum);
            Assert.Contains(sustained.WisdomSegments, s => s.Title == "GetString126");

            // Over 120 rounds the six 20-round blocks use tenths 1,3,2,4,1,3 (the index wraps
            // after four). That is 10, 30, 20, 40, 10 and 30 % loss, a mean of 140/6 ≈ 23.3 %,
            // compared to one decimal place.
            var loss = r[WisdomTestId.WanTestC].Stats.Single(s => s.Key == "GetString12").Value;
            Assert.Equal(23.3, loss, 1);

            // Hop 3 loses as the target does, hop 2 less alike: the closer match stays first.
            var weaker = Run(Far.Take(3).ToArray(), (round, hop) => hop >= 2 && Lost(round, hop == 2 ? new[] { 1, 3, 2, 2, 1, 3 } : new[] { 1, 3, 2, 4, 1, 3 }, 20) ? (double?)null : 5);
            Assert.Equal(new[] { 3, 2 }, weaker[WisdomTestId.LatencyTestG].WisdomHosts.Select(h => h.HopNumber));
        }

        [Fact]
        public void LagAtTheTargetFailsTheLatencyRules()
        {
            // Hop 1 answers slowly; the target swings between 20 and 180 ms from minute 10 to 20.
            var r = Run(Home, (round, hop) => hop == 1 ? 50 : hop == 2 ? 5 : round / 20 % 6 is 2 or 3 ? (round % 2 == 0 ? 20 : 180) : 8, includeDetails: true);

            Assert.Equal(WisdomResultEnum.Fail_Target_SustainedPoorQualityOfService, r[WisdomTestId.WanTestF].ResultEnum);
            Assert.Equal(WisdomResultEnum.Fail, r[WisdomTestId.WanTestE].ResultEnum);
            // The swing is one unbroken 20-round stretch, so WanTestE reports a single segment
            // inside a single segment group.
            Assert.Single(r[WisdomTestId.WanTestE].WisdomSegments.Single().Segments);

            // Hop 1 answers in 50 ms while hop 2 and the target are faster, so hop 1 alone is
            // flagged as slow.
            var slowHop = r[WisdomTestId.LatencyTestD];
            Assert.Equal("GetString110", slowHop.Title);
            Assert.Equal(1, slowHop.WisdomHosts.Single().HopNumber);

            var latency = r[WisdomTestId.LatencyTestJ];
            // LatencyTestJ still passes despite the swing. Its details hold one hop entry whose
            // box plot is checked below; the test asks for them through includeDetails.
            Assert.Equal(WisdomResultEnum.Pass, latency.ResultEnum);
            var boxes = latency.HopDetails.Single().BoxPlotChart.Data;
            // Thirty boxes over 120 rounds gives four rounds per box if split evenly. Box 0 covers
            // rounds 0–3, all at 8 ms, so its median is 8. Box 12 covers rounds 48–51, inside the
            // swing, where 20 and 180 alternate to a mean of 100.
            Assert.Equal(30, boxes.Count);
            Assert.Equal(8, boxes[0].Median);
            Assert.Equal(100, boxes[12].Mean);
        }

        [Fact]
        public void LossThatStopsBeforeTheTargetIsARedHerring()
        {
            // Hops 2 and 6 lose 0, 20, 10 and 30 % in turn, 2.5 minutes each; the target loses none.
            var r = Run(Far, (round, hop) => (hop == 2 || hop == 6) && Lost(round, new[] { 0, 2, 1, 3 }, 10) ? (double?)null : 5);

            var unreachable = r[WisdomTestId.LatencyTestC].WisdomHosts;
            // Loss that never reaches the target is reported as unreachable hops and red herrings
            // at hops 2 and 6. LatencyTestF passes because the target itself loses nothing.
            Assert.Equal(new[] { 2, 6 }, unreachable.Select(h => h.HopNumber));
            Assert.Equal(new[] { 2, 6 }, r[WisdomTestId.LatencyTestE].WisdomHosts.Select(h => h.HopNumber));
            Assert.Equal(WisdomResultEnum.Pass, r[WisdomTestId.LatencyTestF].ResultEnum);

            // Of the two lossy hops, only hop 6, the last router before the target, is named for
            // bandwidth saturation, although hop 2 has the same pattern.
            var bandwidth = r[WisdomTestId.LatencyTestI];
            Assert.Equal(WisdomResultEnum.Fail_WAN_SustainedBandwidthSaturation, bandwidth.ResultEnum);
            Assert.Equal(6, bandwidth.WisdomHosts.Single().HopNumber);
        }
    }
}
