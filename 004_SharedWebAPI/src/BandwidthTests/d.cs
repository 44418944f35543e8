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

        internal override WisdomResult Evaluate( TestContext d, bool e ) {
            List<IHost> g = d.GetAllHosts();
            IHost h = d.GetTargetHost();
            TimeSpan f = TimeSpan.FromMinutes( 5 );
            IDataPointBuckets i = d.GetDataPointBuckets( h, f, false, true );

            //The "best result" host and its correlation to this host
            List< ( IHost host, double correlation ) > j = new List< ( IHost host, double correlation )>();
            List< WisdomTestHopDetail > k = new List< WisdomTestHopDetail >();

            // Only buckets passing the WisdomTestBase.HasMinimumLoss( a, 2f, 7f ) filter are kept. Correlation
            // needs at least two points, so fewer than two makes the test not relevant.
            List< IDataPointBucket > l = WisdomTestBase.FilterBuckets( i, a => WisdomTestBase.HasMinimumLoss( a, 2f, 7f ) );
            if ( l.Count < 2 ) {
                return CreateResult( WisdomResultEnum.NotRelevant );
            }

            List< DateTime > m = l.Select( a => d.GetBucketTime( f, a ) ).ToList();

            // Hosts are walked in reverse order of d.GetHops(). The loop stops early on a NaN
            // coefficient or on a weak, non-near match, so the order decides which hosts are ever
            // compared.
            foreach ( IHost host in d.GetHops().Reverse() ) {
                if ( host.HostID == h.HostID || g.Any( a => a.HostID == host.HostID ) ) {
                    continue;
                }

                IDataPointBuckets n = d.GetDataPointBuckets( host, f, false, true );

                // Host buckets are matched to the target's kept buckets. A host missing any of
                // them is skipped, so q and r always line up index for index.
                List< IDataPointBucket > o = WisdomTestBase.MatchBuckets( l, n );

                if ( o.Count != l.Count ) {
                    continue;
                }

                // we need to filter out common entries that have no packet loss noise (both hosts)
                int p = o.Count( a => a.LatencyCount + a.LostPacketCount > 0 );
                // Skip hosts where fewer than 60% of the shared buckets saw any traffic. With 10
                // buckets, at least 6 must have latency or lost-packet samples.
                if ( p < o.Count * .6 ) {
                    continue;
                }

                double[] q = l
                    .Select( a => a.LostPacketPc )
                    .ToArray();
                var r = o
                    .Select( a => a.LostPacketPc )
                    .ToArray();
                // Pearson needs variance in both series. A constant loss series gives NaN, which
                // ends the whole scan below rather than skipping just this host.
                double s = Correlation.Pearson( r, q );

                WisdomTestHopDetail t;

                // The hop detail is added before the NaN and threshold checks. With e set, every
                // host that reaches this point is charted, even the one that ends the loop.
                if ( e ) {
                    int u = d.GetHopNumber( host );
                    t = new WisdomTestHopDetail {
                        HostId        = host.HostID,
                        Name          = host.FullDisplayName,
                        HopNumber     = u,
                        Details       = string.Format( StringTable.GetString105(), r.Length, s ),
                        WisdomCharts = new List< WisdomChart > {
                            new WisdomChart {
                                Title            = StringTable.GetString99(),
                                Series          = new List< string > {
                                    StringTable.GetString100(), string.Format( StringTable.GetString101(), u )
                                },
                                SeriesData       = new List< double[] > {
                                    q, r
                                },
                                TimeSeries       = m,
                                TimeBaseUnitStep = ( int ) f.TotalMinutes,
                                ColSize          = q.Length < 20 ? 6 : 12
                            },
                            new WisdomChart {
                                Title            = StringTable.GetString106(),
                                Series          = new List< string > {
                                    StringTable.GetString103(),
                                },
                                SeriesData       = new List< double[] > {
                                    q.Select( (a,b) => a-r[b] ).ToArray()
                                },
                                TimeSeries       = m,
                                TimeBaseUnitStep = ( int ) f.TotalMinutes,
                                ColSize          = q.Length < 20 ? 6 : 12
                            }
                        }
                    };
                    k.Add(t);
                }

                if ( Double.IsNaN( s ) ) {
                    break;
                }

                // The first host above 0.7 starts the list. Later hosts above 0.7 are handled by
                // the else branch further down.
                if ( s > 0.7f && !j.Any() ) {
                    j.Add((host, s));
                }
                else if ( s < 0.7f ) {
                    // so this is the highest ranked coeff packet loss host now. we're done, not going to be any
                    // better of a match.

                    // Allow a near match (10% tollerance) to break the loop though.

                    bool near = true;
                    // The host counts as near only if its loss times 1.1 reaches the target's loss
                    // in every bucket. For example, r = 9 and q = 10 gives 9.9 < 10, so it is not
                    // near and the loop stops.
                    for ( int z = 0; z < q.Length; z++ ) {
                        if ( r[ z ] * 1.1 < q[ z ] ) {
                            near = false;
                            break;
                        }
                    }

                    if ( !near ) {
                        break;
                    }
                }
                else {
                    (IHost highestCorrelationHost, double highestCorrelation) = j.First();
                    // Example: best 0.95 and this host 0.78 differ by 0.17, so this host is added
                    // after the others. Best 0.9 and this host 0.8 differ by only 0.1, so the list
                    // is reset to this host alone.
                    if ( highestCorrelation - s > 0.15f/*15 percent buffer between packet loss hosts*/ ) {
                        j.Add((host, s));
                    }
                    else {
                        j.Clear();
                        j.Add( ( host, s ) );
                    }
                }
            }

            // The segment stats below only run when the result has hosts. They take the first
            // segment and the first listed host, index 0 of j.
            WisdomResult result = BuildResult( d, j );
            if ( result.WisdomHosts != null ) {
                result.WisdomSegments = new List< WisdomSegments >{
                    new WisdomSegments{
                        Segments = WisdomTestBase.BuildSegments(m,f)
                    }
                };
                WisdomSegment segment = result.WisdomSegments.First().Segments.First();
                IHost segmentHost = d.GetHost( result.WisdomHosts.First().HostID );
                IDateTimeRange timeRange = segment.TimeRange;
                var segmentDataPoints = d.GetStats( new[] { segmentHost }, timeRange );
                segment.Stats = WisdomTestBase.BuildStats( segmentDataPoints, segmentHost, HopScope.Mean );
            }
            // Hop details are attached only when requested and at least one host produced a chart.
            if ( e && k.Any()) {
                result.HopDetails = k;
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
        internal override WisdomResult Evaluate( TestContext c, bool d ) {

            UnreachableHopsCheck highestRatingTest = new UnreachableHopsCheck();
            List<WisdomHost> highRatingHosts = highestRatingTest.Evaluate(c, d).WisdomHosts;

            HostListCheck timeSeries = new HostListCheck();
            List<WisdomHost> timeSeriesHosts = timeSeries.Evaluate(c, d).WisdomHosts;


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
        internal override WisdomResult Evaluate( TestContext c, bool d ) {

            List<IHost> latencyHosts = c.GetLatencyRedHerrings();

            List<WisdomHost> hosts = latencyHosts.Select(x => new WisdomHost() {
                Name = x.FullDisplayName,
                HopNumber = c.GetHopNumber(x),
                HostID = x.HostID,
                UniqueID = c.GetUniqueID(x),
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
        
        internal override WisdomResult Evaluate( TestContext c, bool d ) {

            List<IHost> packetLossHosts = c.GetAllHosts();
            List<WisdomHost> hosts = new List<WisdomHost>();

            // Hop numbers come from the position in c.GetHops(), counted from 1. This differs from the
            // c.GetHopNumber(host) numbering used by the other checks.
            for(int i = 0; i < c.GetHops().Length; i++) {

                IHost host = c.GetHops()[i];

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
                    UniqueID = c.GetUniqueID(host),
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

        internal override WisdomResult Evaluate( TestContext d, bool e ) {

            int n = d.GetRespondingHosts().Count();

            bool m = d.HasTargetResponded();

            // When m is true and d.GetHopCount() is 1, the result is an early pass, before any response
            // counts are examined.
            if ( m && d.GetHopCount() == 1 ) {
                WisdomResult R = CreateResult( WisdomResultEnum.Pass );
                R.Description = new[] { StringTable.GetString114() };
                return R;
            }
            
            string description = StringTable.GetString115();

            // The outbound and combined-inbound failures are only possible when m is false. When m
            // is true, the code falls through to the time-exceeded check.
            if ( !m ) {
                if ( d.GetHopCount() == 1 ) {
                    WisdomResult R = CreateResult( WisdomResultEnum.Fail_Firewall_OutboundEchoRequestsBlocked );
                    R.ReadMoreUrl = StringTable.GetString116();
                    R.Description = new[] { description, StringTable.GetString117() };
                    return R;
                }
                else if ( n == 0 || n == 1 && d.Statistics.GetStandardDeviation( d.GetRespondingHost( 0 ) ) < 0.005 ) {
                    WisdomResult R = CreateResult( WisdomResultEnum.Fail_Firewall_InboundEchoAndTimeExpiredResponsesBlocked );
                    R.ReadMoreUrl = StringTable.GetString118();
                    R.Description = new[] { description };
                    return R;
                }
            }

            // The same condition as above, reached when m is true, or when m is false and neither
            // earlier failure matched.
            if ( n == 0 || n == 1 && d.Statistics.GetStandardDeviation( d.GetRespondingHost( 0 ) ) < 0.005 ) {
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

        internal override WisdomResult Evaluate( TestContext d, bool e ) {
            IHost segmentHost = d.GetTargetHost();
            float averageLatency = d.Statistics.GetAverageLatency(segmentHost);
            float standardDeviation = d.Statistics.GetStandardDeviation(segmentHost);
            float jitter = d.Statistics.GetJitter(segmentHost);
            // This divides by the standard deviation, while the segment test below divides by the
            // average latency. A zero divisor gives infinity or NaN in float, not an exception.
            float jitterRatio = jitter/standardDeviation*100;

            WisdomResult R = this.CreateDefaultResult();

            TimeSpan TIME_SEGMENTS = TimeSpan.FromMinutes( 5.0 );

            IDataPointBuckets conversationDataPoints = d.GetDataPointBuckets( d.GetTargetHost(), TIME_SEGMENTS, true, true );
            IDateTimeRange conversationTimeRange = d.GetTimeRange();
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

            if ( e ) {
                List< DateTime > timeSeries = conversationDataPoints.GetBuckets()
                    .Select( a => d.GetBucketTime( TIME_SEGMENTS, a ) )
                    .ToList();

                WisdomTestHopDetail hopDetail = new WisdomTestHopDetail() {
                    HostId    = segmentHost.HostID,
                    Name      = segmentHost.FullDisplayName,
                    HopNumber = d.GetHopNumber( segmentHost ),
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
            // charts when e is set.
            R.HopDetails = hopDetails;
            
            if ( !segments.Any() ) {
                R.ResultEnum = WisdomResultEnum.Pass;
                return R;
            }

            R.ResultEnum = WisdomResultEnum.Fail;
            R.WisdomSegments = new List<WisdomSegments>() {
                new WisdomSegments() {
                    Title = string.Format(StringTable.GetString124(), JITTER_RATIO_THRESHOLD),
                    Segments = BuildSegments( d, segments, HopScope.Target ).ToList()
                }
            };
            return R;
        }
    }
}
