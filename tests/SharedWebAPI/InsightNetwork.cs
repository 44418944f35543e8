using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using BandwidthTests;
using Platform;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Persistence;
using SharedWebAPI.Wisdom;
using Sockets;

namespace Tests.SharedWebAPI
{
    /// <summary>
    /// A network in a script: routers answer TTLs 1..n, 127.0.0.1 answers from TTL n+1. The script
    /// gives a probe's latency by round and hop (n+1 is the target), or null for a lost one; after
    /// the last round probes wait until the trace is paused. With no script it sends real echo
    /// requests.
    /// </summary>
    public class ScriptedNetwork : IProbeSender
    {
        static readonly TimeSpan Step = TimeSpan.FromSeconds(15);

        readonly IPAddress[] _Routers;
        readonly Func<int, int, double?> _Script;
        readonly int _Rounds;
        readonly IProbeSender _Real;
        int _Round = -1;

        public ScriptedNetwork(string[] routers, Func<int, int, double?> script, int rounds)
        {
            _Routers = routers.Select(IPAddress.Parse).ToArray();
            _Script = script;
            _Rounds = rounds;
            _Real = script == null ? new PingProbeSender() : null;
        }

        public int Round => Volatile.Read(ref _Round);

        public async Task<ProbeResult> ProbeAsync(IPAddress source, IPAddress destination, byte ttl, byte typeOfService, int timeout, byte[] payload, CancellationToken cancellationToken)
        {
            if (ttl == 1)
                Interlocked.Increment(ref _Round);
            if (Round >= _Rounds)
                await Task.Delay(Timeout.Infinite, cancellationToken);
            if (_Real != null)
                return await _Real.ProbeAsync(source, destination, ttl, typeOfService, timeout, payload, cancellationToken);

            int hop = Math.Min(ttl, _Routers.Length + 1);
            double? latency = _Script(Round, hop);
            bool router = hop <= _Routers.Length;
            if (latency == null)
                return new ProbeResult { Status = IPStatus.TimedOut, Ttl = ttl };
            return new ProbeResult { Status = router ? IPStatus.TtlExpired : IPStatus.Success, Address = router ? _Routers[hop - 1] : destination, RoundTripTime = latency.Value, Ttl = ttl };
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Traces 127.0.0.1 through the network for its rounds, then loads the session's file again
        /// with its rounds 15 s apart (so 120 rounds span 30 minutes) and runs every insight test
        /// through the runner on the loaded session's samples from round fromRound on. Checks that
        /// the progress callback got each result.
        /// </summary>
        public Dictionary<WisdomTestId, WisdomResult> RunInsights(bool includeDetails = false, int fromRound = 0)
        {
            string folder = Path.Combine(Path.GetTempPath(), "insight-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (PingServer server = new PingServer(folder, this, new NoNames(), new DnsResolver(new NoNames())))
                {
                    ICollector collector = (ICollector)server.CreateCollector("127.0.0.1", null, null, "config-a", TimeSpan.FromMilliseconds(5), "insights", 0, CollectorMode.AllHops, null, null, 0, false);
                    DateTime limit = DateTime.UtcNow.AddSeconds(30);
                    while (Round < _Rounds && DateTime.UtcNow < limit)
                        Thread.Sleep(5);
                    collector.Pause();

                    SessionData session = SessionData.FromBytes(server.SavePP2(collector.CollectorID, DateTime.MinValue, default(DateTime), 0, LicenseStatusMode.Unlicensed).Result);
                    long[] rounds = session.Hosts.SelectMany(h => h.Times).Distinct().OrderBy(t => t).ToArray();
                    foreach (HostData host in session.Hosts)
                        host.Times = host.Times.Select(t => rounds[0] + Step.Ticks * Array.IndexOf(rounds, t)).ToArray();
                    string loaded = server.LoadPP2(session.ToBytes(), null, 0, false, null, null, false);

                    WisdomTestRunner runner = new WisdomTestRunner(server, null);
                    DateTimeRange range = runner.GetDefaultTimeRange(loaded, 24 * 60).Result;
                    range.Start = range.Start.AddTicks(Step.Ticks * fromRound);
                    List<WisdomResult> progress = new List<WisdomResult>();
                    WisdomInsight insight = runner.RunTargetWisdomTests(loaded, range, runner.GetAllTests(includeDetails), includeDetails, progress.Add).Result;

                    Xunit.Assert.Equal(insight.Results, progress);
                    Xunit.Assert.Equal(15, progress.Count);
                    return progress.ToDictionary(r => r.TestID);
                }
            }
            finally
            {
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Answers no names, so the scripted routers are never looked up.
        /// </summary>
        class NoNames : IAddressResolver
        {
            public IPAddress[] ResolveAddresses(string hostName, System.Net.Sockets.AddressFamily addressFamily) => IPAddress.TryParse(hostName, out IPAddress a) ? new[] { a } : new IPAddress[0];

            public string[] ResolveHosts(IPAddress address, bool includeAliases) => new string[0];
        }
    }
}
