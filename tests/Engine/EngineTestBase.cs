using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Platform;
using Seldevel.Controller;
using Sockets;

namespace Tests.Engine
{
    /// <summary>
    /// A server on a fresh data folder; by default it traces for real.
    /// </summary>
    public abstract class EngineTestBase : IDisposable
    {
        protected static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(40);

        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"));

        PingServer _Server;

        protected PingServer Server => _Server ?? (_Server = new PingServer(Folder));

        protected PingServer UseServer(IProbeSender sender, IAddressResolver resolver = null)
        {
            return _Server = new PingServer(Folder, sender, resolver ?? new NoNames(), new DnsResolver(resolver ?? new NoNames()));
        }

        protected ICollector Trace(string target = "127.0.0.1", bool persist = true)
        {
            return (ICollector)Server.CreateCollector(target, null, null, "config-a", Interval, "test", 0, CollectorMode.AllHops, null, null, 0, persist);
        }

        protected static void WaitFor(Func<bool> condition)
        {
            DateTime limit = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > limit)
                    throw new TimeoutException("The condition did not come true");
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            _Server?.Dispose();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Answers no names, so scripted routers are never looked up.
        /// </summary>
        protected class NoNames : IAddressResolver
        {
            public IPAddress[] ResolveAddresses(string hostName, AddressFamily addressFamily) => IPAddress.TryParse(hostName, out IPAddress a) ? new[] { a } : new IPAddress[0];

            public string[] ResolveHosts(IPAddress address, bool includeAliases) => new string[0];
        }
    }

    /// <summary>
    /// A network in a script: routers answer TTLs 1..n, the destination answers from TTL n+1. The
    /// script gives the latency of the k-th probe at a hop, or null for a lost one; once a hop's
    /// script runs out its probes wait until cancelled, so no further round completes.
    /// </summary>
    public class ScriptedProbeSender : IProbeSender
    {
        readonly IPAddress[] _Routers;
        readonly double?[][] _Script;
        readonly ConcurrentDictionary<int, int> _Counts = new ConcurrentDictionary<int, int>();

        public ScriptedProbeSender(IPAddress[] routers, params double?[][] script)
        {
            _Routers = routers;
            _Script = script;
        }

        public async Task<ProbeResult> ProbeAsync(IPAddress source, IPAddress destination, byte ttl, byte typeOfService, int timeout, byte[] payload, CancellationToken cancellationToken)
        {
            int hop = Math.Min(ttl, _Routers.Length + 1);
            int k = _Counts.AddOrUpdate(ttl, 0, (_, n) => n + 1);
            if (k >= _Script[hop - 1].Length)
                await Task.Delay(Timeout.Infinite, cancellationToken);

            double? latency = _Script[hop - 1][k];
            if (latency == null)
                return new ProbeResult { Status = IPStatus.TimedOut, Ttl = ttl };
            bool router = hop <= _Routers.Length;
            return new ProbeResult { Status = router ? IPStatus.TtlExpired : IPStatus.Success, Address = router ? _Routers[hop - 1] : destination, RoundTripTime = latency.Value, Ttl = ttl };
        }

        public void Dispose()
        {
        }
    }
}
