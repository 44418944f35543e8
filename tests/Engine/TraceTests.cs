/*
 * Checks a collector made by the base class's Trace helper against a loopback target: repeated
 * sampling, pause and resume, closing with status events, re-creation from the closed collector's
 * settings, final-hop-only routing, host renaming and custom values, and refusal of a name that
 * cannot resolve. Instead of sleeping a fixed time, each test polls with WaitFor until a sample
 * count or a recorded TTL count reaches a threshold. Two tests pass a CountingSender to UseServer
 * before calling Trace, so every probe is answered at once from the destination and each TTL sent
 * is recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Model;
using Xunit;

namespace Tests.Engine
{
    public class TraceTests : EngineTestBase
    {
        [Theory]
        [InlineData("127.0.0.1")]
        [InlineData("localhost")]
        public void TracesTheTargetOnItsInterval(string target)
        {
            // Both an IP literal and a host name must lead to the same single-hop loopback trace.
            ICollector collector = Trace(target);

            // Waiting for three samples shows that the interval drives repeated probing, not just
            // one trace.
            WaitFor(() => collector.GetSampleCount() >= 3);
            IHost host = collector.TargetHost;
            // A loopback target has no routers between it and the source, so the target is both
            // host 1 and hop 1, and the route holds only that one entry.
            Assert.Equal(1, host.HostID);
            Assert.Equal(1, host.HopNumber);
            Assert.True(IPAddress.IsLoopback(host.IPAddress));
            Assert.Single(collector.GetRoute());
            Assert.Contains(collector.CollectorID, Server.GetRunningCollectorsIDs());
            Assert.Equal(collector.CollectorID, Server.GetCollectorIDBySessionID(collector.SessionID));
            // Host 1 is the target, and every sample over the whole date range must have been
            // answered.
            Assert.All(collector.GetSamples(1, DateTime.MinValue, DateTime.MaxValue), s => Assert.False(s.Lost));
            // Only the name target is checked for its DNS name, because an IP literal gives no
            // name to compare against.
            if (target == "localhost")
                Assert.Equal("localhost", host.DnsName);
        }

        [Fact]
        public async Task PausesResumesClosesAndIsCreatedAgainWithItsSettings()
        {
            ICollector collector = Trace();
            List<CollectorAction> actions = new List<CollectorAction>();
            Server.CollectionStatusEvent += e => actions.Add(e.Action);
            WaitFor(() => collector.GetSampleCount() >= 2);

            collector.Pause();
            Assert.False(collector.IsLive);
            long paused = collector.GetSampleCount();
            // The 150 ms pause gives an active trace time to add samples, so an unchanged count
            // proves that sampling has stopped.
            System.Threading.Thread.Sleep(150);
            Assert.Equal(paused, collector.GetSampleCount());

            collector.Start();
            // Requiring more than paused + 1 means at least two new samples after Start.
            WaitFor(() => collector.GetSampleCount() > paused + 1);

            string config = null;
            TimeSpan interval = TimeSpan.Zero;
            collector.ConfigurationChanged += e => config = e.ConfigID;
            collector.TraceIntervalChanged += e => interval = e.Interval;
            collector.SetConfiguration("config-b");
            collector.SetTraceInterval(TimeSpan.FromMilliseconds(60));
            // These asserts run straight after the setters, so both events must be raised before
            // SetConfiguration and SetTraceInterval return.
            Assert.Equal("config-b", config);
            Assert.Equal(60, interval.TotalMilliseconds);

            string configID = await collector.GetConfigurationIDAsync();
            TimeSpan traceInterval = await collector.GetTraceIntervalAsync();
            var mode = await collector.GetPersistenceModeAsync();
            collector.Close(false);
            Assert.Equal(CollectorStatus.Closed, collector.GetStatus());
            Assert.Null(Server.GetCollectorByID(collector.CollectorID));
            Assert.Equal(new[] { CollectorAction.Paused, CollectorAction.Started, CollectorAction.Closed }, actions);

            // Re-creates the trace from the closed collector's target and alias, configuration,
            // interval and persistence mode. The new collector must get a new ID but keep those
            // settings.
            ICollector again = await Server.CreateCollectorAsync(collector.GetOriginalTargetWithAlias(), null, configID, traceInterval, null, true, mode == Seldevel.Persistence.SessionPersistenceMode.PersistLocally);
            Assert.NotEqual(collector.CollectorID, again.CollectorID);
            Assert.Equal("config-b", again.ConfigID);
            // The 60 ms interval set above reads back as 0.06 s, compared to three decimal places.
            Assert.Equal(0.06, (await again.GetTraceIntervalAsync()).TotalSeconds, 3);
            WaitFor(() => again.GetSampleCount() >= 1);
        }

        [Fact]
        public void FinalHopOnlyProbesTheTargetAlone()
        {
            var sender = new CountingSender();
            UseServer(sender);
            ICollector collector = Trace();
            WaitFor(() => collector.GetSampleCount() >= 2);

            // Switching to final-hop-only must change the TTLs the engine sends, as read back from
            // CountingSender.
            collector.AdjustRoute(true, null);
            Assert.True(collector.IsFinalHopOnly());
            int before = sender.Ttls.Count;
            WaitFor(() => sender.Ttls.Count >= before + 3);
            // In final-hop-only mode, the probe sent for the target alone is expected to use TTL
            // 128.
            Assert.Equal(128, sender.Ttls.Last());

            // Only probes sent after the second AdjustRoute call are counted, because earlier TTLs
            // came from the other mode.
            int adjusted = sender.Ttls.Count;
            collector.AdjustRoute(false, 4);
            Assert.False(collector.IsFinalHopOnly());
            WaitFor(() => sender.Ttls.Skip(adjusted).Contains((byte)4));
            // Apart from the TTL-128 target probes, no TTL after this call goes above 4. So the
            // second argument caps the TTLs used for router hops.
            Assert.Equal(4, sender.Ttls.Skip(adjusted).Where(ttl => ttl != 128).Max());
        }

        [Fact]
        public void HostsAreReResolvedRenamedAndGivenValues()
        {
            ICollector collector = Trace("localhost");
            List<string> names = new List<string>();
            collector.GetHostEvents(1).HostNameChanged += e => names.Add(e.Name);

            collector.ReResolveDnsName(1);
            Assert.True(IPAddress.IsLoopback(collector.TargetHost.IPAddress));

            collector.RenameHost(1, "home");
            collector.SetCustomValue(1, "site", "lab");
            // RenameHost sets PreferredName; the DNS name of the host is left to resolution.
            Assert.Equal("home", collector.TargetHost.PreferredName);
            Assert.Contains("home", names);
            Assert.Equal("lab", collector.TargetHost.CustomValues["site"]);
            // An unknown host ID throws KeyNotFoundException instead of being ignored.
            Assert.Throws<KeyNotFoundException>(() => collector.RenameHost(99, "x"));
        }

        [Fact]
        public void AnUnresolvableTargetIsRefused()
        {
            // CountingSender keeps real probes off the network, in case the collector were
            // created.
            UseServer(new CountingSender());
            // The .invalid top-level domain is reserved and never resolves, so Trace must throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Trace("no-such-host.invalid"));
        }

        /// <summary>
        /// Answers every probe from the destination, noting each TTL.
        /// </summary>
        class CountingSender : Sockets.IProbeSender
        {
            /// <summary>
            /// A concurrent queue lets the test thread read TTLs while the engine is still adding
            /// them.
            /// </summary>
            public readonly System.Collections.Concurrent.ConcurrentQueue<byte> Ttls = new System.Collections.Concurrent.ConcurrentQueue<byte>();

            public System.Threading.Tasks.Task<Sockets.ProbeResult> ProbeAsync(IPAddress source, IPAddress destination, byte ttl, byte typeOfService, int timeout, byte[] payload, System.Threading.CancellationToken cancellationToken)
            {
                Ttls.Enqueue(ttl);
                // Each probe is reported as a success from the destination, with a 1 ms round trip
                // and its own TTL echoed back.
                return System.Threading.Tasks.Task.FromResult(new Sockets.ProbeResult { Status = System.Net.NetworkInformation.IPStatus.Success, Address = destination, RoundTripTime = 1, Ttl = ttl });
            }

            public void Dispose()
            {
            }
        }
    }
}
