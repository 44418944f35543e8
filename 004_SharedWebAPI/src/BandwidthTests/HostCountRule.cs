/*
 * Two diagnostic rules built on WisdomTestBase, each turning a TestContext into a WisdomResult.
 * HostCountRule passes when there are no hosts or any response was counted, and otherwise fails
 * with a title picked by whether the client itself saw loss to the target host. HopDetectionRule
 * splits the target host's pings into 2.5 minute buckets, walks the hops and correlates each hop's
 * packet-loss timeline with the target's. It keeps the hops whose loss tracks the target, hands
 * them to BuildResult and, when that yields hosts, attaches mean stats for the first segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Resources;
using MathNet.Numerics.Statistics;
using SharedWebAPI.Wisdom;
using Seldevel.Model;

namespace BandwidthTests {
	internal class HostCountRule : WisdomTestBase {
		public HostCountRule() : base(StringTable.GetString92(), WisdomTestId.LatencyTestB, FeedbackKind.KindSecond, allowClientSideOnlyTest: true) { }

		/// <summary>
		/// Checks run in order: an empty host list and any counted response both pass before the
		/// client-side loss lookup is reached.
		/// </summary>
		internal override WisdomResult Evaluate(TestContext context, bool includeDetails) {
			var numberOfHosts = context.GetHosts().Count();

			if (numberOfHosts == 0) {
				return CreateResult(WisdomResultEnum.Pass);
			}

			var stats = context.GetResponseCount();

			if (stats > 0) {
				return CreateResult(WisdomResultEnum.Pass);
			}

			var clientLostPercentage = context.ClientChecker.GetLostPercentage(context.GetTargetHost());
			var result = CreateResult(WisdomResultEnum.Fail);

			// A client loss of exactly 0 takes the second title; anything above it takes the
			// first.
			if (clientLostPercentage > 0) {
				result.Title = StringTable.GetString93();
			} else {
				result.Title = StringTable.GetString94();
			}

			result.ReadMoreUrl = StringTable.GetString95();
			result.Description = new[] {StringTable.GetString96()};

			return result;
		}
	}

	internal class HopDetectionRule : WisdomTestBase {
		public HopDetectionRule() : base(StringTable.GetString97(), WisdomTestId.LatencyTestF, FeedbackKind.KindSecond, false) { }

		/// <summary>
		/// The result is NotRelevant with fewer than two usable buckets; otherwise the hops kept in
		/// results go to BuildResult. Per-hop chart details are collected only when includeDetails
		/// is set.
		/// </summary>
		internal override WisdomResult Evaluate(TestContext context, bool includeDetails) {
			var allHosts = context.GetAllHosts();
			var firstHostInHops = context.GetTargetHost();
			var sampleRate = TimeSpan.FromMinutes(2.5);
			var targetHostDataPointBuckets = context.GetDataPointBuckets(firstHostInHops, sampleRate, true, true);
			var results = new List<(IHost host, double coeff)>();
			var hopDetails = new List<WisdomTestHopDetail>();

			// Only consider buckets where we have sent at least 7 pings
			var targetHostDataPointBucketsToTest = FilterBuckets(targetHostDataPointBuckets, t => HasMinimumPings(t, 7));

			if (targetHostDataPointBucketsToTest.Count < 2) {
				// Not enough data to establish correlation
				return CreateResult(WisdomResultEnum.NotRelevant);
			}

			// Bucket times are taken once from the filtered buckets and shared by every chart, so
			// each chart's x-axis matches the target's buckets.
			var timeSeries = targetHostDataPointBucketsToTest.Select(t => context.GetBucketTime(sampleRate, t)).ToList();

			// Hops are visited in reverse of the order GetHops returns them, skipping the target
			// itself and any host already in the full host list.
			foreach (var host in context.GetHops().Reverse()) {
				if (host.HostID == firstHostInHops.HostID)
					continue;

				if (allHosts.Any(t => t.HostID == host.HostID))
					continue;

				var otherHostDataPointBuckets = context.GetDataPointBuckets(host, sampleRate, true, true);
				var comparedBuckets = MatchBuckets(targetHostDataPointBucketsToTest, otherHostDataPointBuckets);

				if (comparedBuckets.Count != targetHostDataPointBucketsToTest.Count)
					continue; // We lost all pings in some of the buckets so cannot consider this host

				// Example: with 10 buckets, at least 6 must hold a lost or latency count above
				// zero.
				if (comparedBuckets.Count(t => t.LostPacketCount + t.LatencyCount > 0) < comparedBuckets.Count * 0.6)
					continue; // We have not received enough pings from this host to be considered

				var targetHostLossTimeline = targetHostDataPointBucketsToTest.Select(t => t.LostPacketPc).ToArray();
				var otherHostLossTimeline = comparedBuckets.Select(t => t.LostPacketPc).ToArray();
				// Both correlations compare per-bucket loss percentages; only the Pearson value
				// drives the decisions below, while Spearman only feeds the details text.
				var coeff = Correlation.Pearson(otherHostLossTimeline, targetHostLossTimeline);
				var scoeff = Correlation.Spearman(otherHostLossTimeline, targetHostLossTimeline);

				// Create the debug details for the caller
				// Only build this if the caller asked for it
				if (includeDetails) {
					var hopNumber = context.GetHopNumber(host);
					// Each detail holds two charts: target and hop loss side by side, then their
					// per-bucket difference, target minus hop; fewer than 20 points gives column
					// size 6, otherwise 12.
					var hopDetail = new WisdomTestHopDetail {
						HostId = host.HostID,
						Name = host.FullDisplayName,
						HopNumber = hopNumber,
						Details = string.Format(StringTable.GetString98(), otherHostLossTimeline.Length, coeff, scoeff),
						WisdomCharts = new List<WisdomChart>
						{
							new WisdomChart {
								Title = StringTable.GetString99(),
								Series = new List<string> { StringTable.GetString100(), String.Format(StringTable.GetString101(), hopNumber) },
								SeriesData = new List<double[]> { targetHostLossTimeline, otherHostLossTimeline },
								TimeSeries = timeSeries,
								TimeBaseUnitStep = (int) sampleRate.TotalMinutes,
								ColSize = targetHostLossTimeline.Length < 20 ? 6 : 12
							},
							new WisdomChart {
								Title = StringTable.GetString102(),
								Series = new List<string> { StringTable.GetString103() },
								SeriesData = new List<double[]> { targetHostLossTimeline.Select((t, i) => t - otherHostLossTimeline[i]).ToArray() },
								TimeSeries = timeSeries,
								TimeBaseUnitStep = (int) sampleRate.TotalMinutes,
								ColSize = targetHostLossTimeline.Length < 20 ? 6 : 12
							}
						}
					};

					hopDetails.Add(hopDetail);
				}

				// Special cases

				if (Double.IsNaN(coeff))
					break; // No variation to lost data release

				// The first hop whose loss follows the target (Pearson above 0.7) seeds the
				// results list.
				if (coeff > 0.7f && !results.Any()) { // Cannot have started with a destination with loss if legging the test
					results.Add((host, coeff));
					continue;
				}

				if (coeff < 0.7f) {
					var cnt = 0;

					// Stop once a noticeable difference (15% + in the lost % figures) shows in more than 25% of the datapoints
					for (var i = 0; i < targetHostLossTimeline.Length; i++) {
						if (otherHostLossTimeline[i] < targetHostLossTimeline[i] * 0.85)
							cnt++;
					}

					// Example: 8 buckets with 3 where the hop's loss is below 85% of the target's
					// gives 37.5%, so the walk stops; 2 of 8 is exactly 25% and the hop is just
					// skipped.
					if ((double) cnt / targetHostLossTimeline.Length * 100 > 25)
						break;

					continue;
				}

				// Reached only with Pearson at 0.7 or more and a non-empty list. Example: first
				// entry 0.95 and hop 0.75 differ by 0.2, so the hop goes in front; at 0.85 the gap
				// is 0.1 and the hop replaces the list.
				if ((results.First().coeff - coeff) > 0.15f) {
					// No point including previous modem for example, note the -ive
					results.Insert(0, (host, coeff));
				} else {
					results.Clear();
					results.Add((host, coeff));
				}
			}

			var result = BuildResult(context, results);

			// Segments and stats are added only when BuildResult set WisdomHosts; the first
			// segment's time range bounds the mean stats of the first listed host.
			if (result.WisdomHosts != null) {
				result.WisdomSegments = new List<WisdomSegments> {
					new WisdomSegments {
						Segments = BuildSegments(timeSeries, sampleRate)
					}
				};

				var firstSegment = result.WisdomSegments.First().Segments.First();
				var lastHost = context.GetHost(result.WisdomHosts.First().HostID);
				var lastHostRange = firstSegment.TimeRange;
				var stats = context.GetStats(new[] {lastHost}, lastHostRange);

				firstSegment.Stats = BuildStats(stats, lastHost, HopScope.Mean);
			}

			if (hopDetails.Any()) {
				result.HopDetails = hopDetails;
			}

			return result;
		}
	}
}
