/*
 * Locates the hop that saturates during sustained transfers. Buckets from the WAN hop of interest
 * are filtered down to stressed ones. The stressed series is then correlated with the matching
 * buckets of every host that is neither that hop nor one of those returned by
 * GetHostsWithinFiveHops. Hosts whose Pearson score clears 0.7 and beats the previous accepted
 * host by more than 0.15 go to BuildResult. The first result host's hop number is then set against
 * the last LAN hop from GetLanProbeHopNumber to place the bottleneck in the home network, at the
 * LAN/ISP border, or beyond it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using App.Resources;
using MathNet.Numerics.Statistics;
using SharedWebAPI.Wisdom;
using Seldevel.Model;

namespace BandwidthTests
{
	public class SustainedBandwidthTest : WisdomTestBase
	{
		public SustainedBandwidthTest()
			: base(StringTable.GetString144(), WisdomTestId.LatencyTestI, FeedbackKind.KindSecond, false)
	    {
	    }
	    internal override WisdomResult Evaluate(TestContext context, Boolean includeDetails)
	    {
	        TimeSpan lTimeSpanOfInterest = TimeSpan.FromMinutes(2.5);
	        IHost lFirstHop = context.GetWanHopOfInterest();

	        IDataPointBuckets lRecentDataPoints = context.GetDataPointBuckets(lFirstHop, lTimeSpanOfInterest, true, true);
			List<IHost> lFirstHopIpAddresses = context.GetHostsWithinFiveHops();

			// define the link thresholds between the average minimum latency and the percentage
			// of it that is allowed before a bucket counts as loaded.
			ThresholdPair<float, float>[] lBytesDelayMaxThresholds = new[]
			{
				new ThresholdPair<float, float>(bytesInM:  30, percentOfMax: 400),
				new ThresholdPair<float, float>(bytesInM:  60, percentOfMax: 300),
				new ThresholdPair<float, float>(bytesInM: 100, percentOfMax: 250),
				new ThresholdPair<float, float>(bytesInM: 150, percentOfMax: 200),
			};
			// used when the latency is above every tier
			float lOldPercentMax = 150;

			float lFirstHopLatencyMax = lRecentDataPoints.GetBuckets().Average(q => q.LatencyMinimum);
			// Tiers are scanned in order and the first whose first value exceeds the average is
			// used, so they must stay ascending. For example, an average minimum latency of 45
			// picks the 60 tier, giving a fail latency of 45 × 300 / 100 = 135. At 200 no tier
			// matches, and 150% gives 300.
			ThresholdPair<float, float> lDelayMax = lBytesDelayMaxThresholds.FirstOrDefault(q => lFirstHopLatencyMax < q.GetFirst());
			float lTestFailLatencyMax = lFirstHopLatencyMax * ((lDelayMax?.GetSecond() ?? lOldPercentMax) / 100);
			List<(IHost, Double)> lPasses = new List<(IHost, double)>();
			List<WisdomTestHopDetail> lHopDetails = new List<WisdomTestHopDetail>();
			// A bucket counts as stressed when its average aggregate is under 80 or its average
			// latency exceeds the fail latency. With none, there is no window to correlate
			// against.
			List<IDataPointBucket> lStressDataPoints = FilterBuckets(lRecentDataPoints, q => GetAverageAggregate(q) < 80 || q.AverageLatency > lTestFailLatencyMax);
			if (!lStressDataPoints.Any()) return CreateResult(WisdomResultEnum.NotRelevant);
			List<DateTime> lTimeSeries = lStressDataPoints.Select(q => context.GetBucketTime(lTimeSpanOfInterest, q)).ToList();

            // check for link utilization on the other testable hops.
			foreach (IHost lHost in context.GetAllHosts())
			{
				// Only hosts other than the hop of interest and the nearby hosts are candidates
				// for the bottleneck.
				if (lHost.HostID == lFirstHop.HostID || lFirstHopIpAddresses.Any(q => q.HostID == lHost.HostID)) continue;

				IDataPointBuckets lHostDataPoints = context.GetDataPointBuckets(lHost, lTimeSpanOfInterest, true, true);
				List<IDataPointBucket> lDataPointBuckets = MatchBuckets(lStressDataPoints, lHostDataPoints);

				// Every stressed bucket must have a match, so both arrays passed to the
				// correlations line up index by index.
				if (lDataPointBuckets.Count != lStressDataPoints.Count) continue;
				// At least 60% of matched buckets must hold a latency sample or a lost packet; for
				// example, 10 buckets need 6.
				if (lDataPointBuckets.Count(q => (q.LatencyCount + q.LostPacketCount) > 0) < lDataPointBuckets.Count * 0.6) continue;

				// lData holds the stressed hop's aggregates and lStressDataPointArray the
				// candidate host's, bucket by bucket.
				double[] lData = lStressDataPoints.Select(q => GetAverageAggregate(q)).ToArray();
				double[] lStressDataPointArray = lDataPointBuckets.Select(q => GetAverageAggregate(q)).ToArray();

				Double lPearsonScore = Correlation.Pearson(lStressDataPointArray, lData);
				Double lSpearmanScore = Correlation.Spearman(lStressDataPointArray, lData);

				if (includeDetails)
				{
					Int32 lHopNumber = context.GetHopNumber(lHost);
					WisdomTestHopDetail d = new WisdomTestHopDetail() { HostId = lHost.HostID, Name = lHost.FullDisplayName, HopNumber = lHopNumber, Details = $"Sample Size:{lStressDataPointArray.Length}, Pearson:{lPearsonScore}, Spearman:{lSpearmanScore}.", };

					//charting
					d.WisdomCharts = new List<WisdomChart>();
					// TimeBaseUnitStep truncates 2.5 minutes to 2, and series shorter than 20
					// points get ColSize 6 rather than 12.
					d.WisdomCharts.Add(new WisdomChart() { Title = "Average Throughput", Series = new List<string>() { "Data", $"Hop{lHopNumber} LATENCY" }, SeriesData = new List<double[]>() { lData, lStressDataPointArray }, TimeSeries = lTimeSeries, TimeBaseUnitStep = (Int32)lTimeSpanOfInterest.TotalMinutes, ColSize = lData.Length < 20 ? 6 : 12 });
					// The deviation series is the element-wise difference of stressed-hop value
					// minus candidate-host value.
					d.WisdomCharts.Add(new WisdomChart() { Title = "Average Delay IntraCell Deviation", Series = new List<string> { "Hop Average Delay(?) deviation from average" }, SeriesData = new List<double[]> { lData.Select((n, i) => n - lStressDataPointArray[i]).ToArray() }, TimeSeries = lTimeSeries, TimeBaseUnitStep = (Int32)lTimeSpanOfInterest.TotalMinutes, ColSize = lData.Length < 20 ? 6 : 12 });

					//flag
					lHopDetails.Add(d);
				}

	            // A constant series yields a NaN correlation, which is excluded. Because each
	            // later host must exceed the last accepted score by more than 0.15, scores in
	            // lPasses strictly increase. For example, 0.72 is accepted, 0.80 is rejected and
	            // 0.90 is accepted.
	            if (!Double.IsNaN(lPearsonScore) && lPearsonScore >= .7f)
	            {
	                if (!lPasses.Any())
	                {
	                    lPasses.Add((lHost, lPearsonScore));
	                }
	                else
	                {
	                    (IHost, Double) lLast = lPasses.Last();
	                    if (lPearsonScore - lLast.Item2 > 0.15f)
	                        lPasses.Add((lHost, lPearsonScore));
	                }
	            }
			}

			WisdomResult lResult = BuildResult(context, lPasses);
			if (lHopDetails.Any()) lResult.HopDetails = lHopDetails;
            // A passing build means no correlated bottleneck, which this test reports as not
            // relevant.
            if (lResult.ResultEnum == WisdomResultEnum.Pass)
            {
                lResult.ResultEnum = WisdomResultEnum.NotRelevant;
                return lResult;
            }
			
			// The first host in the result is treated as the bottleneck whose hop number decides
			// the verdict below.
			WisdomHost lMax = lResult.WisdomHosts.First();
			if (lResult.WisdomHosts != null)
				lResult.WisdomSegments = new List<WisdomSegments>{ new WisdomSegments() { Segments = BuildSegments(lTimeSeries, lTimeSpanOfInterest) } };
			Int32 lProbeNumber = GetLanProbeHopNumber(context);
			// The hop just past the last LAN hop is the border, and a private address there places
			// the bottleneck on the consumer side.
			if (lProbeNumber + 1 == lMax.HopNumber)
			{
				IPAddress lHopFourAddress = context.GetWanHop(lMax.HopNumber).IPAddress;
				if (IsPrivateAddress(lHopFourAddress))
				{
					lResult.TestTitle = "Large sustained transfers show the bottleneck is at the home network / Consumer side of the ISP border";
					lResult.ResultEnum = WisdomResultEnum.Fail_WAN_SustainedBandwidthSaturation_LAN_Network_Border;
				}
				else
				{
					lResult.ResultEnum = WisdomResultEnum.Fail_WAN_SustainedBandwidthSaturation_LAN_ISP_Border;
					lResult.TestTitle = "Large sustained transfers show the bottleneck is on the [ISP’s] end of the link";
				}
				return lResult;
			}

			// Hops up to the last LAN hop are in the home network; anything farther than the
			// border is on the Internet side.
			if (lMax.HopNumber <= lProbeNumber)
			{
                lResult.ResultEnum = WisdomResultEnum.Fail_LAN_SustainedBandwidthSaturation;
				lResult.TestTitle = "Large sustained transfers show the bottleneck is in the home network";
			}
            else
            {
                lResult.ResultEnum = WisdomResultEnum.Fail_WAN_SustainedBandwidthSaturation;
                lResult.TestTitle = "Large sustained transfers show the bottleneck is on the Internet / Cloud end of the link";
			}

			return lResult;
	    }

		private int GetLanProbeHopNumber(TestContext context)
		{
			IHost lFirst = context.GetWanHop(1);
			// A first hop outside the LAN means only hop 1 is counted as local.
			if (!IpAddressHelper.IsLanAddress(lFirst.IPAddress)) return 1;
			int lReturnHops = 1;
			float lFirstHopMovingAvg = context.RollingMillisecondAverager.GetAverage(context.GetWanHop(1));
			// The allowed extra latency per LAN hop is three times hop 1's rolling average, capped
			// at 5 ms; for example, 1 ms gives 3 and 4 ms gives 5.
			float lMaxLatencyOnLanLink = Math.Min(5, lFirstHopMovingAvg * 3);


			int lCurrentHop = 2;
			var lIHost = context.GetWanHop(lCurrentHop);
			// The walk stops at the first empty, public, or too-slow hop that also differs from
			// hop 1 in its first two octets. The last hop that passed is returned.
			while (!lIHost.IsEmpty() && IsPrivateAddress(lIHost.IPAddress) &&
			       (context.RollingMillisecondAverager.GetAverage(lIHost) - lFirstHopMovingAvg < lMaxLatencyOnLanLink ||
			        IsSameSlash16(lFirst.IPAddress, lIHost.IPAddress)))
			{
				lReturnHops = lCurrentHop;
				lCurrentHop++;
				lIHost = context.GetWanHop(lCurrentHop);
			}
			return lReturnHops;
		}

		// http://stackoverflow.com/questions/3606447/better-way-to-compare-two-ip-addresses
		private static Boolean IsInSubnet(IPAddress aHostIP, IPAddress aSubnetIP, Int32 aSubnetBitMask)
		{
			Int32 lHostIP = BitConverter.ToInt32(aHostIP.GetAddressBytes(), 0);
			Int32 lSubnetIP = BitConverter.ToInt32(aSubnetIP.GetAddressBytes(), 0);
			Int32 lComputedMask = IPAddress.HostToNetworkOrder(-1 << (32 - aSubnetBitMask));

			Boolean lOnSameLan = (lHostIP & lComputedMask) == (lSubnetIP & lComputedMask);
			return lOnSameLan;
		}

		private static Boolean IsPrivateAddress(IPAddress aComparisonAddress)
		{
			// These three ranges are the private IPv4 blocks.
			return IsInSubnet(aComparisonAddress, IPAddress.Parse("10.0.0.0"), 8) ||
				IsInSubnet(aComparisonAddress, IPAddress.Parse("172.16.0.0"), 12) ||
				IsInSubnet(aComparisonAddress, IPAddress.Parse("192.168.0.0"), 16);
		}
	    private static Boolean IsSameSlash16(IPAddress h1, IPAddress h2)
	    {
			Byte[] lHop1 = h1.GetAddressBytes();
	        Byte[] lHop2 = h2.GetAddressBytes();
	        return lHop1[0] == lHop2[0] && lHop1[1] == lHop2[1];
	    }
    }
}
