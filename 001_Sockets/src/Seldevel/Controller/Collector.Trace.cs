/*
 * Runs one probe round for the collector and fits the replies into its route. TraceRoundAsync
 * reads its settings under _Lock and sends probes without holding a lock. Then, under _PersistLock
 * and _Lock, it passes the replies to ApplyRoute (or to TargetSample in final-hop mode), records
 * the samples and stores them when the session is persisted. Each newly found host gets a
 * background name lookup through ResolveName, and the per-host events fire last, outside both
 * locks. The remaining public methods rename, re-resolve or annotate hosts and save the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Model;
using Sockets;

namespace Seldevel.Controller
{
    public partial class Collector
    {
        /// <summary>
        /// The TTL of a probe that should reach the target whatever the route.
        /// </summary>
        const byte FinalHopTtl = 128;

        /// <summary>
        /// One round: echo probes with TTL 1, 2, ... (all hops up to the known route's length, or
        /// up to the maximum while the route is not known), or the target alone in final-hop mode.
        /// </summary>
        async Task TraceRoundAsync(CancellationToken token)
        {
            // Every sample of the round carries this start time, so the target and all hops share
            // one timestamp.
            DateTime time = DateTime.UtcNow;
            IPAddress target;
            CollectorMode mode;
            int hops, timeout, payload;
            lock (_Lock)
            {
                target = _Target.IPAddress;
                mode = _Mode;
                // With a known route only its hops are probed; otherwise probes go up to MaxHops
                // so that the target can be found.
                hops = _RouteComplete ? _Route.Count : _Config.MaxHops;
                // The timeout is capped by the interval and floored at 100 ms: TimeoutMs 5000 with
                // a 1 s interval gives 1000, and a 50 ms interval gives 100.
                timeout = (int)Math.Max(100, Math.Min(_Config.TimeoutMs, _Interval.TotalMilliseconds));
                payload = _Config.PayloadSize;
            }

            ProbeResult[] results;
            if (mode == CollectorMode.FinalHopOnly)
                results = new[] { await ProbeAsync(target, FinalHopTtl, timeout, payload, token).ConfigureAwait(false) };
            else
                results = await Task.WhenAll(Enumerable.Range(1, hops).Select(ttl => ProbeAsync(target, (byte)ttl, timeout, payload, token))).ConfigureAwait(false);

            List<KeyValuePair<Host, Sample>> samples;
            List<Host> changed = new List<Host>();
            List<Host> found = new List<Host>();
            lock (_PersistLock)
            {
                lock (_Lock)
                {
                    // A pause or close during the round drops its results.
                    if (token.IsCancellationRequested)
                        return;
                    // Pause and Close cancel under _Lock, so the check above and this recording
                    // cannot interleave with them: a round is recorded whole or not at all.
                    samples = mode == CollectorMode.FinalHopOnly ? new List<KeyValuePair<Host, Sample>> { TargetSample(results[0], time) } : ApplyRoute(results, time, changed, found);
                    foreach (KeyValuePair<Host, Sample> sample in samples)
                        Record(sample.Key, sample.Value);
                }

                // The store writes stay inside _PersistLock but outside _Lock, so code that reads
                // state under _Lock does not wait on the store.
                if (ShouldPerformPersist())
                {
                    foreach (Host host in changed)
                        _Server.Store.SaveHost(SessionID, ToHostData(host, DateTime.MaxValue, DateTime.MaxValue, null));
                    _Server.Store.AddSamples(SessionID, time, samples.Select(s => new KeyValuePair<int, Sample>(s.Key.HostID, s.Value)));
                }
            }

            // Name lookups can block on the network, so each new host is resolved on the thread
            // pool and the round does not wait for it.
            foreach (Host host in found)
                _ = Task.Run(() => ResolveName(host));

            TraceEventArgs targetArgs = null;
            foreach (KeyValuePair<Host, Sample> sample in samples)
            {
                TraceEventArgs args = new TraceEventArgs { CollectorID = CollectorID, HostID = sample.Key.HostID, HopNumber = sample.Key.HopNumber, Time = time, Latency = sample.Value.Latency, Lost = sample.Value.Lost };
                // In both modes samples ends with the target's entry, so targetArgs is set before
                // TraceHop fires.
                if (sample.Key == _Target)
                    targetArgs = args;
                sample.Key.RaiseTraceHop(args);
            }
            TraceHop?.Invoke(targetArgs);
        }

        async Task<ProbeResult> ProbeAsync(IPAddress target, byte ttl, int timeout, int payload, CancellationToken token)
        {
            // Cancellation passes through to RunAsync; any other failure becomes a lost sample for
            // that TTL.
            try
            {
                return await _Server.ProbeSender.ProbeAsync(null, target, ttl, 0, timeout, new byte[payload], token).ConfigureAwait(false);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // A probe that could not be sent counts as lost.
                return new ProbeResult { Status = IPStatus.Unknown, Ttl = ttl };
            }
        }

        /// <summary>
        /// Fits a round's replies to the route: the first echo reply marks the target's hop; each
        /// hop before it belongs to the host that answered there, or to the hop's known host (or a
        /// host without address) when nothing answered.
        /// </summary>
        List<KeyValuePair<Host, Sample>> ApplyRoute(ProbeResult[] results, DateTime time, List<Host> changed, List<Host> found)
        {
            // reached is the 1-based hop of the first echo reply, or 0 when there is none:
            // [TtlExpired, TimedOut, Success, Success] gives 3.
            int reached = Array.FindIndex(results, r => r.Status == IPStatus.Success) + 1;
            int length;
            if (reached > 0)
            {
                length = reached;
                _RouteComplete = true;
            }
            else if (_RouteComplete)
            {
                // Nothing reached the target, so the known length is kept and the target's sample
                // counts as lost.
                length = _Route.Count;
                // A router answering at the target's hop means the route got longer.
                if (results[length - 1].Status == IPStatus.TtlExpired)
                    _RouteComplete = false;
            }
            else
            {
                int lastAnswer = Array.FindLastIndex(results, r => r.Status == IPStatus.TtlExpired);
                // The target is placed one hop past the last router that answered: TtlExpired at
                // TTL 1 to 5 gives 6, and no answers give 1.
                length = lastAnswer + 2;
            }

            List<KeyValuePair<Host, Sample>> samples = new List<KeyValuePair<Host, Sample>>();
            for (int hop = 1; hop < length; hop++)
            {
                // length can exceed the number of probes by one, so a hop without a probe counts
                // as timed out.
                ProbeResult result = hop <= results.Length ? results[hop - 1] : new ProbeResult { Status = IPStatus.TimedOut };
                // The host known at this hop is reused unless it is the target, which may now sit
                // further out.
                Host current = hop <= _Route.Count ? GetHostLocked(_Route[hop - 1]) : null;
                if (current == _Target)
                    current = null;

                Host host;
                // A router reply keeps the known host if the address matches, and otherwise finds
                // or adds a host by address. With no reply, the known host stays or an
                // address-less host is added, and SetHop stores it so later silent rounds reuse
                // it.
                if (result.Status == IPStatus.TtlExpired && result.Address != null)
                    host = (current != null && result.Address.Equals(current.IPAddress)) ? current : FindOrAddHost(result.Address, hop, found);
                else
                    host = current ?? FindOrAddHost(null, hop, found);

                SetHop(host, hop, changed);
                samples.Add(new KeyValuePair<Host, Sample>(host, Reply(result, time, IPStatus.TtlExpired)));
            }

            SetHop(_Target, length, changed);
            // Drops the hops past the target when the route has become shorter.
            _Route.RemoveRange(length, _Route.Count - length);
            samples.Add(TargetSample(length <= results.Length ? results[length - 1] : new ProbeResult { Status = IPStatus.TimedOut }, time));
            return samples;
        }

        void SetHop(Host host, int hop, List<Host> changed)
        {
            // Pads with 0 IDs so any hop can be set: a route of 3 entries and hop 5 adds two
            // zeros, then sets entry 4.
            while (_Route.Count < hop)
                _Route.Add(0);
            _Route[hop - 1] = host.HostID;
            // changed lists each moved host once, for the store write in TraceRoundAsync.
            if (host.HopNumber != hop)
            {
                host.HopNumber = hop;
                if (!changed.Contains(host))
                    changed.Add(host);
            }
        }

        Host FindOrAddHost(IPAddress address, int hop, List<Host> found)
        {
            // The target is never matched, so a router that reports the target's address gets its
            // own host; a null address always adds a new host.
            Host host = address == null ? null : _Hosts.FirstOrDefault(h => h != _Target && address.Equals(h.IPAddress));
            if (host == null)
            {
                // A new host starts at hop 0 until SetHop places it.
                host = new Host(CollectorID, _NextHostID++, address, 0, false);
                _Hosts.Add(host);
                found.Add(host);
            }
            return host;
        }

        KeyValuePair<Host, Sample> TargetSample(ProbeResult result, DateTime time)
        {
            return new KeyValuePair<Host, Sample>(_Target, Reply(result, time, IPStatus.Success));
        }

        static Sample Reply(ProbeResult result, DateTime time, IPStatus answered)
        {
            // A reply counts only if its status is the one expected for that role; otherwise the
            // sample is lost, with latency 0.
            return result.Status == answered ? new Sample(time, (float)result.RoundTripTime, false) : new Sample(time, 0, true);
        }

        void Record(Host host, Sample sample)
        {
            host.AddSample(sample);
            _SampleCount++;
            if (_FirstSample == null || sample.Time < _FirstSample)
                _FirstSample = sample.Time;
            if (_LastSample == null || sample.Time > _LastSample)
                _LastSample = sample.Time;
        }

        /// <summary>
        /// Looks up the host's name by its address and reports a new one.
        /// </summary>
        void ResolveName(Host host)
        {
            // No lookup is made for a host whose IsEmpty returns true.
            if (host.IsEmpty())
                return;

            string name;
            try
            {
                // The first non-empty name is used, and a null result leaves name null.
                name = _Server.Resolver.Resolve(host.IPAddress, false)?.FirstOrDefault(n => !string.IsNullOrEmpty(n));
            }
            catch (SocketException)
            {
                return;
            }

            // An unchanged name is neither saved nor announced.
            if (name == null || name == host.DnsName)
                return;
            host.DnsName = name;
            SaveHost(host);
            host.RaiseHostNameChanged(new HostNameResolutionArgs { CollectorID = CollectorID, HostID = host.HostID, Name = name, Address = host.IPAddress });
        }

        internal void ResolveTargetName()
        {
            // Only a target that has no name yet is looked up, on the thread pool.
            if (string.IsNullOrEmpty(_Target.DnsName))
                Task.Run(() => ResolveName(_Target));
        }

        /// <summary>
        /// Looks the host's name up again; a target given by name is first resolved again, and a new
        /// address raises TargetHostChanged.
        /// </summary>
        public void ReResolveDnsName(int hostID)
        {
            Host host = FindHost(hostID);
            // A target given as an IP literal keeps its address; only a target given by name is
            // resolved again, in the same address family.
            if (host == _Target && !IPAddress.TryParse(TargetName, out _))
            {
                IPAddress current = _Target.IPAddress;
                IPAddress address = _Server.ResolveAddress(TargetName, current.AddressFamily);
                if (!address.Equals(current))
                {
                    // The address is changed under _Lock because each round reads it there when it
                    // starts.
                    lock (_Lock)
                        _Target.IPAddress = address;
                    SaveHost(_Target);
                    SaveSessionRow();
                    TargetHostChanged?.Invoke(new TargetHostChangedArgs { CollectorID = CollectorID, HostID = TargetHostID, Address = address });
                }
            }

            // Every host, the target included, then gets a fresh reverse name lookup.
            ResolveName(host);
        }

        public void RenameHost(int hostID, string name)
        {
            Host host = FindHost(hostID);
            // A blank or whitespace name clears the custom name.
            host.CustomName = string.IsNullOrWhiteSpace(name) ? null : name;
            SaveHost(host);
            // The event carries PreferredName, not the raw input.
            host.RaiseHostNameChanged(new HostNameResolutionArgs { CollectorID = CollectorID, HostID = hostID, Name = host.PreferredName, Address = host.IPAddress });
        }

        public void SetCustomValue(int hostID, string key, string value)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("A custom value needs a key", nameof(key));
            Host host = FindHost(hostID);
            host.SetCustomValue(key, value);
            SaveHost(host);
        }
    }
}
