/*
 * Holds one hop's address, names, custom values and samples for a collector. Samples are kept
 * sorted by time under a lock: AddSample appends or binary-inserts, and GetSamples uses the same
 * lower-bound search to cut a range. Display names fall back from custom name to DNS name to
 * address. The internal Raise methods pass trace and name events on to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Seldevel.Controller;

namespace Seldevel.Model
{
    /// <summary>
    /// A host of one collector with its samples in time order.
    /// </summary>
    public class Host : IHost, IHostEvents
    {
        /// <summary>
        /// Sorted by time; every access locks this list.
        /// </summary>
        readonly List<Sample> _Samples = new List<Sample>();
        /// <summary>
        /// Guarded by its own lock, separate from the samples.
        /// </summary>
        readonly Dictionary<string, string> _CustomValues = new Dictionary<string, string>();

        public event HostNameResolutionDelegate HostNameChanged;
        public event TraceEventDelegate TraceHop;

        public Host(string collectorID, int hostID, IPAddress address, int hopNumber, bool isTarget)
        {
            CollectorID = collectorID;
            HostID = hostID;
            // A null address becomes IPAddress.None, so the host counts as empty and its name
            // shows as "*".
            IPAddress = address ?? IPAddress.None;
            HopNumber = hopNumber;
            IsTarget = isTarget;
        }

        public int HostID { get; }

        public int HopNumber { get; internal set; }

        public string CollectorID { get; }

        public IPAddress IPAddress { get; internal set; }

        public string DnsName { get; internal set; }

        public string CustomName { get; internal set; }

        public bool IsTarget { get; }

        public string PreferredName
        {
            get
            {
                if (!string.IsNullOrEmpty(CustomName))
                    return CustomName;
                if (!string.IsNullOrEmpty(DnsName))
                    return DnsName;
                // A host with no names shows its address text, or "*" when it has no real address.
                return IsEmpty() ? "*" : IPAddress.ToString();
            }
        }

        public string FullDisplayName
        {
            get
            {
                if (IsEmpty())
                    return PreferredName;
                string address = IPAddress.ToString();
                string name = PreferredName;
                // A DNS name gives "name (address)"; a host with no name shows its address only
                // once.
                return name == address ? address : name + " (" + address + ")";
            }
        }

        public IReadOnlyDictionary<string, string> CustomValues
        {
            // Returns a copy taken under the lock.
            get { lock (_CustomValues) return new Dictionary<string, string>(_CustomValues); }
        }

        internal void SetCustomValue(string key, string value)
        {
            lock (_CustomValues)
            {
                // A null value removes the key instead of storing null.
                if (value == null)
                    _CustomValues.Remove(key);
                else
                    _CustomValues[key] = value;
            }
        }

        public bool IsEmpty()
        {
            // A null address is checked too, since IPAddress has an internal setter.
            return IPAddress == null || IPAddress.Equals(IPAddress.None) || IPAddress.Equals(IPAddress.IPv6None);
        }

        public int SampleCount
        {
            get { lock (_Samples) return _Samples.Count; }
        }

        /// <summary>
        /// A sample with the same time as the last one is appended. An earlier one goes before any
        /// equal times: with times 1, 3, 5, a new 3 lands at index 1.
        /// </summary>
        internal void AddSample(Sample sample)
        {
            lock (_Samples)
            {
                // Rounds arrive in time order; loaded data may not, so keep the list sorted.
                if (_Samples.Count > 0 && _Samples[_Samples.Count - 1].Time > sample.Time)
                    _Samples.Insert(FirstIndexAtOrAfter(sample.Time), sample);
                else
                    _Samples.Add(sample);
            }
        }

        /// <summary>
        /// The samples whose time lies from start to end, both included.
        /// </summary>
        public List<Sample> GetSamples(DateTime start, DateTime end)
        {
            lock (_Samples)
            {
                // Starts from a binary search, then scans forward while times are at most end.
                int first = FirstIndexAtOrAfter(start);
                int last = first;
                while (last < _Samples.Count && _Samples[last].Time <= end)
                    last++;
                // Returns a copy. A start after end gives an empty list.
                return _Samples.GetRange(first, last - first);
            }
        }

        public List<Sample> GetSamples()
        {
            lock (_Samples)
                return _Samples.ToList();
        }

        /// <summary>
        /// Lower-bound search that the caller must run under the sample lock. With times 1, 3, 5, a
        /// time of 4 returns 2, and a time after all samples returns Count.
        /// </summary>
        int FirstIndexAtOrAfter(DateTime time)
        {
            int low = 0, high = _Samples.Count;
            while (low < high)
            {
                int mid = (low + high) / 2;
                if (_Samples[mid].Time < time)
                    low = mid + 1;
                else
                    high = mid;
            }
            return low;
        }

        internal void RaiseTraceHop(ITraceEventArgs e)
        {
            // Handlers run on the caller's thread.
            TraceHop?.Invoke(e);
        }

        internal void RaiseHostNameChanged(IHostNameResolutionArgs e)
        {
            HostNameChanged?.Invoke(e);
        }
    }
}
