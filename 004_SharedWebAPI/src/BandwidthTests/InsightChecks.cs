using System;
using System.Collections.Generic;
using System.Linq;
using App.Resources;
using MathNet.Numerics.Statistics;
using Seldevel.Model;
using SharedWebAPI.Wisdom;
using Seldevel.Common;

namespace BandwidthTests {
    internal class HopLossCorrelationCheck : WisdomTestBase {

        public HopLossCorrelationCheck() : base(
            StringTable.GetString104(),
            WisdomTestId.LatencyTestG,
            FeedbackKind.KindSecond,
            false
        ) {
        }

        internal override WisdomResult Evaluate( TestContext context, bool includeDetails ) {
            List<IHost> allHosts = context.GetAllHosts();
            IHost targetHost = context.GetTargetHost();
            TimeSpan sampleRate = TimeSpan.FromMinutes( 5 );
            IDataPointBuckets targetBuckets = context.GetDataPointBuckets( targetHost, sampleRate, false, true );

            //The "best result" host and its correlation to this host
            List< ( IHost host, double correlation ) > results = new List< ( IHost host, double correlation )>();
            List< WisdomTestHopDetail > hopDetails = new List< WisdomTestHopDetail >();

            // Only buckets passing the WisdomTestBase.HasMinimumLoss( a, 2f, 7f ) filter are kept.
            // Correlation needs at least two points, so fewer than two makes the test not relevant.
            List< IDataPointBucket > targetBucketsToTest = WisdomTestBase.FilterBuckets( targetBuckets, a => WisdomTestBase.HasMinimumLoss( a, 2f, 7f ) );
            if ( targetBucketsToTest.Count < 2 ) {
                return CreateResult( WisdomResultEnum.NotRelevant );
            }

            List< DateTime > timeSeries = targetBucketsToTest.Select( a => context.GetBucketTime( sampleRate, a ) ).ToList();

            // Hosts are walked in reverse order of context.GetHops(). The loop stops early on a NaN
            // coefficient or on a weak, non-near match, so the order decides which hosts are ever
            // compared.
            foreach ( IHost host in context.GetHops().Reverse() ) {
                if ( host.HostID == targetHost.HostID || allHosts.Any( a => a.HostID == host.HostID ) ) {
                    continue;
                }

                IDataPointBuckets hostBuckets = context.GetDataPointBuckets( host, sampleRate, false, true );

                // Host buckets are matched to the target's kept buckets. A host missing any of
                // them is skipped, so targetLoss and hostLoss always line up index for index.
                List< IDataPointBucket > comparedBuckets = WisdomTestBase.MatchBuckets( targetBucketsToTest, hostBuckets );

                if ( comparedBuckets.Count != targetBucketsToTest.Count ) {
                    continue;
                }

                // we need to filter out common entries that have no packet loss noise (both hosts)
                int activeCount = comparedBuckets.Count( a => a.LatencyCount + a.LostPacketCount > 0 );
                // Skip hosts where fewer than 60% of the shared buckets saw any traffic. With 10
                // buckets, at least 6 must have latency or lost-packet samples.
                if ( activeCount < comparedBuckets.Count * .6 ) {
                    continue;
                }

                double[] targetLoss = targetBucketsToTest
                    .Select( a => a.LostPacketPc )
                    .ToArray();
                var hostLoss = comparedBuckets
                    .Select( a => a.LostPacketPc )
                    .ToArray();
                // Pearson needs variance in both series. A constant loss series gives NaN, which
                // ends the whole scan below rather than skipping just this host.
                double coeff = Correlation.Pearson( hostLoss, targetLoss );

                WisdomTestHopDetail hopDetail;

                // The hop detail is added before the NaN and threshold checks. With includeDetails
                // set, every host that reaches this point is charted, even the one that ends the loop.
                if ( includeDetails ) {
                    int hopNumber = context.GetHopNumber( host );
                    hopDetail = new WisdomTestHopDetail {
                        HostId        = host.HostID,
                        Name          = host.FullDisplayName,
                        HopNumber     = hopNumber,
                        Details       = string.Format( StringTable.GetString105(), hostLoss.Length, coeff ),
                        WisdomCharts = new List< WisdomChart > {
                            new WisdomChart {
                                Title            = StringTable.GetString99(),
                                Series          = new List< string > {
                                    StringTable.GetString100(), string.Format( StringTable.GetString101(), hopNumber )
                                },
                                SeriesData       = new List< double[] > {
                                    targetLoss, hostLoss
                                },
                                TimeSeries       = timeSeries,
                                TimeBaseUnitStep = ( int ) sampleRate.TotalMinutes,
                                ColSize          = targetLoss.Length < 20 ? 6 : 12
                            },
                            new WisdomChart {
                                Title            = StringTable.GetString106(),
                                Series          = new List< string > {
                                    StringTable.GetString103(),
                                },
                                SeriesData       = new List< double[] > {
                                    targetLoss.Select( (a,b) => a-hostLoss[b] ).ToArray()
                                },
                                TimeSeries       = timeSeries,
                                TimeBaseUnitStep = ( int ) sampleRate.TotalMinutes,
                                ColSize          = targetLoss.Length < 20 ? 6 : 12
                            }
                        }
                    };
                    hopDetails.Add(hopDetail);
                }

                if ( Double.IsNaN( coeff ) ) {
                    break;
                }

                // The first host above 0.7 starts the list. Later hosts above 0.7 are handled by
                // the else branch further down.
                if ( coeff > 0.7f && !results.Any() ) {
                    results.Add((host, coeff));
                }
                else if ( coeff < 0.7f ) {
                    // so this is the highest ranked coeff packet loss host now. we're done, not going to be any
                    // better of a match.

                    // Allow a near match (10% tollerance) to break the loop though.

                    bool near = true;
                    // The host counts as near only if its loss times 1.1 reaches the target's loss
                    // in every bucket. For example, hostLoss = 9 and targetLoss = 10 gives 9.9 < 10,
                    // so it is not near and the loop stops.
                    for ( int z = 0; z < targetLoss.Length; z++ ) {
                        if ( hostLoss[ z ] * 1.1 < targetLoss[ z ] ) {
                            near = false;
                            break;
                        }
                    }

                    if ( !near ) {
                        break;
                    }
                }
                else {
                    (IHost highestCorrelationHost, double highestCorrelation) = results.First();
                    // Example: best 0.95 and this host 0.78 differ by 0.17, so this host is added
                    // after the others. Best 0.9 and this host 0.8 differ by only 0.1, so the list
                    // is reset to this host alone.
                    if ( highestCorrelation - coeff > 0.15f/*15 percent buffer between packet loss hosts*/ ) {
                        results.Add((host, coeff));
                    }
                    else {
                        results.Clear();
                        results.Add( ( host, coeff ) );
                    }
                }
            }

            // The segment stats below only run when the result has hosts. They take the first
            // segment and the first listed host, index 0 of results.
            WisdomResult result = BuildResult( context, results );
            if ( result.WisdomHosts != null ) {
                result.WisdomSegments = new List< WisdomSegments >{
                    new WisdomSegments{
                        Segments = WisdomTestBase.BuildSegments(timeSeries,sampleRate)
                    }
                };
                WisdomSegment segment = result.WisdomSegments.First().Segments.First();
                IHost segmentHost = context.GetHost( result.WisdomHosts.First().HostID );
                IDateTimeRange timeRange = segment.TimeRange;
                var segmentDataPoints = context.GetStats( new[] { segmentHost }, timeRange );
                segment.Stats = WisdomTestBase.BuildStats( segmentDataPoints, segmentHost, HopScope.Mean );
            }
            // Hop details are attached only when requested and at least one host produced a chart.
            if ( includeDetails && hopDetails.Any()) {
                result.HopDetails = hopDetails;
            }

            return result;
        }
    }

    internal class RedHerringMergeCheck : WisdomTestBase {

        public RedHerringMergeCheck() : base(
            StringTable.GetString107(),
            WisdomTestId.LatencyTestE,
            FeedbackKind.KindSecond,
            false
        ) {
        }

        /// <summary>
        /// Combines the packet-loss hop list with the latency hop list. The packet-loss list goes
        /// first, and duplicates are matched by host id, as the two lists number hops differently.
        /// </summary>
        internal override WisdomResult Evaluate( TestContext context, bool includeDetails ) {

            UnreachableHopsCheck highestRatingTest = new UnreachableHopsCheck();
            List<WisdomHost> highRatingHosts = highestRatingTest.Evaluate(context, includeDetails).WisdomHosts;

            HostListCheck timeSeries = new HostListCheck();
            List<WisdomHost> timeSeriesHosts = timeSeries.Evaluate(context, includeDetails).WisdomHosts;


            //combine the two list of hosts into one, removing duplicates
            List<WisdomHost> hosts = new List<WisdomHost>();

            if(highRatingHosts != null) {

                hosts.AddRange(highRatingHosts);

                if(timeSeriesHosts != null) {
                    foreach(WisdomHost tsHost in timeSeriesHosts) {

                        // A latency host that is also a packet-loss host is not added again.
                        // Instead it marks the existing entry, which also changes the object
                        // inside highRatingHosts.
                        WisdomHost match = highRatingHosts.FirstOrDefault(x => x.HostID == tsHost.HostID);
                        if(match == null) {
                            hosts.Add(tsHost);
                        } else {
                            match.RedHerringLatency = true;
                        }
                    }
                }

            } else if(timeSeriesHosts != null) {
                hosts.AddRange(timeSeriesHosts);
            }

            WisdomResult result = CreateDefaultResult();
            // Not relevant only when both sub-checks gave null or empty host lists.
            if(!hosts.Any()) {
                result.ResultEnum = WisdomResultEnum.NotRelevant;
            } else {
                result.WisdomHosts = hosts;
                result.ResultEnum = WisdomResultEnum.Pass;
            }

            return result;
        }

    }

    internal class HostListCheck : WisdomTestBase {

        public HostListCheck() : base(
            StringTable.GetString108(),
            WisdomTestId.LatencyTestD,
            FeedbackKind.KindSecond,
            false
        ) {
        }

        /// <summary>
        /// Always passes. The host list is null rather than empty when no latency hosts exist,
        /// which the merge check depends on.
        /// </summary>
        internal override WisdomResult Evaluate( TestContext context, bool includeDetails ) {

            List<IHost> latencyHosts = context.GetLatencyRedHerrings();

            List<WisdomHost> hosts = latencyHosts.Select(x => new WisdomHost() {
                Name = x.FullDisplayName,
                HopNumber = context.GetHopNumber(x),
                HostID = x.HostID,
                UniqueID = context.GetUniqueID(x),
                RedHerringLatency = true
            }).ToList();

            WisdomResult result = CreateDefaultResult();
            result.ResultEnum = WisdomResultEnum.Pass;
            result.Title = latencyHosts.Any() ? StringTable.GetString110() : StringTable.GetString109();
            result.WisdomHosts = hosts.Any() ? hosts : null;

            return result;
        }

    }

    internal class UnreachableHopsCheck : WisdomTestBase {

        public UnreachableHopsCheck() : base(
            StringTable.GetString111(),
            WisdomTestId.LatencyTestC,
            FeedbackKind.KindSecond,
            false
        ) {
        }
        
        internal override WisdomResult Evaluate( TestContext context, bool includeDetails ) {

            List<IHost> packetLossHosts = context.GetAllHosts();
            List<WisdomHost> hosts = new List<WisdomHost>();

            // Hop numbers come from the position in context.GetHops(), counted from 1. This differs
            // from the context.GetHopNumber(host) numbering used by the other checks.
            for(int i = 0; i < context.GetHops().Length; i++) {

                IHost host = context.GetHops()[i];

                //packet loss host
                bool isPacketLossHost = packetLossHosts.Any(x => x == host);
                if(!isPacketLossHost) {
                    continue;
                }

                // Hosts whose address is IPAddress.None, or an IPv6 multicast address, get a
                // placeholder name instead of their display name.
                bool isNamed = IpAddressHelper.IsIPv4(host.IPAddress) ? !host.IPAddress.Equals(System.Net.IPAddress.None) : !host.IPAddress.IsIPv6Multicast;
                hosts.Add(new WisdomHost() {
                    Name = isNamed ? host.FullDisplayName : StringTable.GetString112(),
                    HopNumber = i + 1,
                    HostID = host.HostID,
                    UniqueID = context.GetUniqueID(host),
                    RedHerringPacketLoss = true
                });
            }

            // Null instead of empty, so that callers can test for no hosts with a null check.
            if(!hosts.Any()) {
                hosts = null;
            }

            WisdomResult result = CreateDefaultResult();
            result.ResultEnum = WisdomResultEnum.Pass;
            result.WisdomHosts = hosts;

            return result;
        }
    }

    internal class EchoFirewallCheck : WisdomTestBase {

        public EchoFirewallCheck() : base(
            StringTable.GetString113(),
            WisdomTestId.FirewallTestA,
            FeedbackKind.KindFirst,
            true
        ) {
        }

        internal override WisdomResult Evaluate( TestContext context, bool includeDetails ) {

            int respondingHostCount = context.GetRespondingHosts().Count();

            bool targetResponded = context.HasTargetResponded();

            // When targetResponded is true and context.GetHopCount() is 1, the result is an early
            // pass, before any response counts are examined.
            if ( targetResponded && context.GetHopCount() == 1 ) {
                WisdomResult R = CreateResult( WisdomResultEnum.Pass );
                R.Description = new[] { StringTable.GetString114() };
                return R;
            }
            
            string description = StringTable.GetString115();

            // The outbound and combined-inbound failures are only possible when targetResponded is
            // false. When it is true, the code falls through to the time-exceeded check.
            if ( !targetResponded ) {
                if ( context.GetHopCount() == 1 ) {
                    WisdomResult R = CreateResult( WisdomResultEnum.Fail_Firewall_OutboundEchoRequestsBlocked );
                    R.ReadMoreUrl = StringTable.GetString116();
                    R.Description = new[] { description, StringTable.GetString117() };
                    return R;
                }
                else if ( respondingHostCount == 0 || respondingHostCount == 1 && context.Statistics.GetStandardDeviation( context.GetRespondingHost( 0 ) ) < 0.005 ) {
                    WisdomResult R = CreateResult( WisdomResultEnum.Fail_Firewall_InboundEchoAndTimeExpiredResponsesBlocked );
                    R.ReadMoreUrl = StringTable.GetString118();
                    R.Description = new[] { description };
                    return R;
                }
            }

            // The same condition as above, reached when targetResponded is true, or when it is
            // false and neither earlier failure matched.
            if ( respondingHostCount == 0 || respondingHostCount == 1 && context.Statistics.GetStandardDeviation( context.GetRespondingHost( 0 ) ) < 0.005 ) {
                WisdomResult R = CreateResult( WisdomResultEnum.Fail_Firewall_InboundTimeExpiredResponsePackets );
                R.ReadMoreUrl = StringTable.GetString118();
                R.Description = new[] { description };
                return R;
            }

            WisdomResult r = CreateResult( WisdomResultEnum.Pass );
            r.Description = new[] { StringTable.GetString114() };
            return r;
        }
    }

    internal class JitterCheck : WisdomTestBase {
        internal JitterCheck() : base(
            StringTable.GetString119(),
            WisdomTestId.WanTestE,
            FeedbackKind.KindThird,
            false
        ) {
        }

        internal override WisdomResult Evaluate( TestContext context, bool includeDetails ) {
            IHost segmentHost = context.GetTargetHost();
            float averageLatency = context.Statistics.GetAverageLatency(segmentHost);
            float standardDeviation = context.Statistics.GetStandardDeviation(segmentHost);
            float jitter = context.Statistics.GetJitter(segmentHost);
            // This divides by the standard deviation, while the segment test below divides by the
            // average latency. A zero divisor gives infinity or NaN in float, not an exception.
            float jitterRatio = jitter/standardDeviation*100;

            WisdomResult R = this.CreateDefaultResult();

            TimeSpan TIME_SEGMENTS = TimeSpan.FromMinutes( 5.0 );

            IDataPointBuckets conversationDataPoints = context.GetDataPointBuckets( context.GetTargetHost(), TIME_SEGMENTS, true, true );
            IDateTimeRange conversationTimeRange = context.GetTimeRange();
            const float JITTER_RATIO_THRESHOLD = 50.0f;

            var segments = TimeSliceFinder.FindSlices(
                TIME_SEGMENTS,
                2,
                conversationDataPoints,
                conversationTimeRange,
                a => {
                    // Ratio of jitter to average latency, as a percentage. Example: jitter 30 over
                    // latency 50 gives 60, which is above 50 and flagged. A zero-latency bucket
                    // yields infinity or NaN; infinity is flagged and NaN is not.
                    float jr = a.Jitter / a.AverageLatency * 100;
                    return jr > JITTER_RATIO_THRESHOLD;
                }
            );

            List< WisdomTestHopDetail > hopDetails = null;

            if ( includeDetails ) {
                List< DateTime > timeSeries = conversationDataPoints.GetBuckets()
                    .Select( a => context.GetBucketTime( TIME_SEGMENTS, a ) )
                    .ToList();

                WisdomTestHopDetail hopDetail = new WisdomTestHopDetail() {
                    HostId    = segmentHost.HostID,
                    Name      = segmentHost.FullDisplayName,
                    HopNumber = context.GetHopNumber( segmentHost ),
                    Details   = string.Format( StringTable.GetString120(), TIME_SEGMENTS.TotalMinutes ),
                    WisdomCharts = new List< WisdomChart >() {
                        new WisdomChart() {
                            Title            = StringTable.GetString121(),
                            Series          = new List< string > {
                                StringTable.GetString100(),
                            },
                            SeriesData       = new List< double[] > {
                                conversationDataPoints.GetBuckets()
                                    .Select( a => ( double ) a.Jitter / ( double ) a.AverageLatency * 100 )
                                    .ToArray()
                            },
                            TimeSeries       = timeSeries,
                            TimeBaseUnitStep = ( int ) TIME_SEGMENTS.TotalMinutes,
                            ColSize          = 12
                        },
                        new WisdomChart() {
                            Title  = StringTable.GetString122(),
                            Series = new List< string > {
                                StringTable.GetString100(),
                            },
                            SeriesData = new List< double[] > {
                                conversationDataPoints.GetBuckets()
                                    .Select( a => ( double ) a.AverageLatency )
                                    .ToArray()
                            },
                            TimeSeries       = timeSeries,
                            TimeBaseUnitStep = ( int ) TIME_SEGMENTS.TotalMinutes,
                            ColSize          = 12
                        },
                        new WisdomChart() {
                            Title = StringTable.GetString123(),
                            Series = new List< string > {
                                StringTable.GetString100(),
                            },
                            SeriesData = new List< double[] > {
                                conversationDataPoints.GetBuckets()
                                    .Select( a => ( double ) a.Jitter )
                                    .ToArray()
                            },
                            TimeSeries       = timeSeries,
                            TimeBaseUnitStep = ( int ) TIME_SEGMENTS.TotalMinutes,
                            ColSize          = 12
                        }
                    }
                };
                hopDetails = new List< WisdomTestHopDetail > { hopDetail };
            }

            // Hop details are set before the pass or fail decision, so both outcomes carry the
            // charts when includeDetails is set.
            R.HopDetails = hopDetails;
            
            if ( !segments.Any() ) {
                R.ResultEnum = WisdomResultEnum.Pass;
                return R;
            }

            R.ResultEnum = WisdomResultEnum.Fail;
            R.WisdomSegments = new List<WisdomSegments>() {
                new WisdomSegments() {
                    Title = string.Format(StringTable.GetString124(), JITTER_RATIO_THRESHOLD),
                    Segments = BuildSegments( context, segments, HopScope.Target ).ToList()
                }
            };
            return R;
        }
    }
}
