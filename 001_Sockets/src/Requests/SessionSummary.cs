/*
 * Keeps a lock-guarded list of collector and host pairs for one session and relays their events to
 * subscribers, adding SessionId to trace hops, name changes and item changes. Hosts enter through
 * AddHost or TrackHost, which add the item under the lock, fill it in afterwards, hook the
 * collector's handlers with its first item and hook the host's handlers with each item. RemoveHost
 * reverses this and unhooks the collector with its last item. When constructed with
 * requireEntireDataAggregation, it tracks every running collector's target host at once and
 * follows the ping server's CollectionStatusEvent, so collectors that start later are tracked too.
 * Dispose unhooks everything and clears the list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Remoting;
using Seldevel.Model;
using Seldevel.Controller;
using Sockets;

namespace Requests
{
	/// <summary>
	/// Every access to _Items happens inside lock(_Items), and every event is raised after that
	/// lock is released.
	/// </summary>
	[Remoting.ConstructClass(Remoting.ConstructType.Singleton)]
	public class SessionSummary : RemotableService, ISummary
	{
		/// <summary>
		/// These events re-raise what collectors and hosts report; only TraceHop and NameChanged
		/// pass SessionId alongside the data.
		/// </summary>
		public event CollectorEventDelegate TraceHop;
		public event HostNameResolutionDelegate HostNameResolved;
		public event CollectorStatusEventDelegate CollectorStatusChanged;
		public event TargetHostChangedDelegate TargetHostChanged;
		public event ConfigurationChangedDelegate ConfigurationChanged;
        public event TraceIntervalChangedDelegate TraceIntervalChanged;
        public event SummaryItemsChangedDelegate ItemsChanged;
        public event SummaryNameChangedDelegate NameChanged;

        /// <summary>
        /// TrackHost keeps the (CollectorID, HostID) pair unique in this list, and all lookups and
        /// removals match on that pair.
        /// </summary>
        List<SummaryItem> _Items = new List<SummaryItem>();

		/// <summary>
		/// Returns a copy taken under the lock, so callers can enumerate it while hosts are added
		/// or removed; assigning the property always throws.
		/// </summary>
		public List<ISummaryItem> Items { get { lock (_Items) return _Items.Cast<ISummaryItem>().ToList(); } set { throw new InvalidOperationException(); } }
        bool _RequireEntireDataAggregation;
        /// <summary>
        /// IncludeRunning reads and writes the flag the constructor uses to choose its mode;
        /// changing it later does not subscribe or unsubscribe CollectionStatusEvent, but it does
        /// change how later TrackHost calls and Started events behave.
        /// </summary>
        public bool IncludeRunning { get { return _RequireEntireDataAggregation; } set { _RequireEntireDataAggregation = value; } }
        string _SessionId;
        public string SessionId { get { return _SessionId; } set { _SessionId = value; } }
        int _Capacity;
        public int Capacity { get { return _Capacity; } set { _Capacity = value; } }

        string _Name;
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                SetName(value);
            }
        }

        /// <summary>
        /// NameChanged is raised only when the value differs, so setting the same name twice
        /// notifies once.
        /// </summary>
        public void SetName(string value)
        {
            if (_Name != value)
            {
                _Name = value;
                if (NameChanged != null)
                    NameChanged(SessionId, _Name);
            }
        }

        string _ConfigId;
        public string ConfigId
        {
            get
            {
                return _ConfigId;
            }
            set
            {
                _ConfigId = value;
            }
        }

        /// <summary>
        /// Explicit ISummary member that reads and writes the base class's ContractID.
        /// </summary>
        string ISummary.ContractID
        {
            get
            {
                return base.ContractID;
            }

            set {
                base.ContractID = value;
            }
        }

        public void SetConfigID(string value)
        {
            ConfigId = value;
        }

        /// <summary>
        /// The assignment runs on the thread pool, and ConfigureAwait(false) keeps the continuation
        /// off the caller's context.
        /// </summary>
        public async Task SetConfigIDAsync(string value)
        {
            await Task.Run(() => ConfigId = value).ConfigureAwait(false);
        }

        IPingServer _PingObject;

        /// <summary>
        /// Linear scan under the lock that returns the list's own item, not a copy, or null when no
        /// pair matches.
        /// </summary>
        public SummaryItem FindHost(string collectorID, int hostID)
        {
            lock (_Items)
            {
                foreach (SummaryItem item in _Items)
                {
                    if (item.CollectorID == collectorID && item.HostID == hostID)
                        return item;
                }
            }

            return null;
        }

        public SessionSummary(IPingServer pingObject, bool requireEntireDataAggregation, IServerTransport transport, string name, string sessionId) : base(transport, StringResources.oN(), false)
        {
            _PingObject = pingObject;
            IncludeRunning = requireEntireDataAggregation;
            _Name = name;
            SessionId = sessionId;
            // pingObject is dereferenced here and again in Dispose, so it must not be null.
            ConfigId = pingObject.GetDefaultConfigID();

            // In this mode each collector already running is tracked through its TargetHost with a
            // total of zero, and each one raises HostAdded.
            if (_RequireEntireDataAggregation)
            {
                string[] collectorIDs = _PingObject.GetRunningCollectorsIDs();

                foreach (string collectorID in collectorIDs)
                {
                    ICollector collector = _PingObject.GetCollectorByID(collectorID);
                    TrackHost(collector, collector.TargetHost, 0);
                }

                // CollectionStatusEvent is subscribed only in this mode and only after the initial
                // tracking; Dispose unsubscribes it in either mode.
                _PingObject.CollectionStatusEvent += _PingObject_CollectionStatusEvent;
            }
        }

        /// <summary>
        /// The caller awaits the returned task, so an exception rethrown here reaches it with its
        /// original type and stack trace.
        /// </summary>
        public async Task AddHost(string collectorID, int hostID)
        {
            try
            {
                ICollector collector = await _PingObject.GetCollectorByIDAsync(collectorID);
                // An unknown collector or host ID leaves the list unchanged and raises no
                // ItemsChanged.
                if (collector != null)
                {
                    IHost host = collector.GetHost(hostID);
                    if (host != null)
                        TrackHost(collector, host);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void TrackHost(ICollector collector, IHost host, int totalTargetAdded = 0)
        {
            if (collector == null || host == null)
                return;

            SummaryItem summaryItem;
            bool firstOfCollector;

            lock (_Items)
            {
                // Calling this twice with collector c1 and host 1 adds one item and raises one
                // HostAdded; the second call returns here.
                if (_Items.FirstOrDefault(s => s.CollectorID == collector.CollectorID && s.HostID == host.HostID) != null)
                    return;

                // The item gets its IDs before it is added, so the check above sees them; the rest
                // is filled in after the lock is released.
                firstOfCollector = !_Items.Any(s => s.CollectorID == collector.CollectorID);
                summaryItem = new SummaryItem();
                summaryItem.CollectorID = collector.CollectorID;
                summaryItem.HostID = host.HostID;
                _Items.Add(summaryItem);
            }

            // Until these run, another thread calling FindHost or Items can see this item with
            // Collector and HostEvents still null.
            summaryItem.HostEvents = collector.GetHostEvents(host.HostID);
            summaryItem.Collector = collector;
            summaryItem.SetTotalTargetAdded(totalTargetAdded);

            // The collector's handlers are attached with its first item only; in include-running
            // mode its status comes through the ping server's CollectionStatusEvent instead.
            if (firstOfCollector)
            {
                // With (c1,1) tracked, tracking (c1,2) skips this block, while tracking (c2,5)
                // hooks c2; each collector is therefore hooked once.
                if (!_RequireEntireDataAggregation)
                    collector.StatusChanged += _PingObject_CollectionStatusEvent;
                collector.TargetHostChanged += Item_TargetHostChanged;
                collector.ConfigurationChanged += Item_ConfigurationChanged;
                collector.TraceIntervalChanged += Item_TraceIntervalChanged;
            }

            // Host handlers are hooked per item, so each tracked host forwards its own trace hops
            // and name changes.
            summaryItem.HostEvents.HostNameChanged += Item_HostNameChanged;
            summaryItem.HostEvents.TraceHop += Item_TraceHop;

            // HostAdded is raised only after all handlers are hooked.
            if (ItemsChanged != null)
            {
                DataChange dataChange = new DataChange();
                dataChange.SetRequestSessionID(SessionId);
                dataChange.Change = SummaryChangeType.HostAdded;
                dataChange.CollectorID = collector.CollectorID;
                dataChange.HostID = host.HostID;
                ItemsChanged(dataChange);
            }
        }

        /// <summary>
        /// Collector-level relays forward the args unchanged.
        /// </summary>
        void Item_ConfigurationChanged(IConfigurationChangedArgs e)
        {
            if (ConfigurationChanged != null)
                ConfigurationChanged(e);
        }

        void Item_TraceIntervalChanged(ITraceIntervalChangedArgs e)
        {
            if (TraceIntervalChanged != null)
                TraceIntervalChanged(e);
        }

        /// <summary>
        /// The list is copied and cleared under the lock, then handlers are unhooked outside it;
        /// StatusChanged is unhooked whatever the mode, and no HostRemoved changes are raised for
        /// the cleared items.
        /// </summary>
        public override void Dispose()
        {
            _PingObject.CollectionStatusEvent -= _PingObject_CollectionStatusEvent;
            List<SummaryItem> items;

            lock (_Items)
            {
                items = _Items.ToList();
                _Items.Clear();
            }

            foreach (var item in items)
            {
                if (item != null)
                {
                    if (item.Collector != null)
                    {
                        item.Collector.StatusChanged -= _PingObject_CollectionStatusEvent;
                        item.Collector.TargetHostChanged -= Item_TargetHostChanged;
                        item.Collector.ConfigurationChanged -= Item_ConfigurationChanged;
                        item.Collector.TraceIntervalChanged -= Item_TraceIntervalChanged;
                    }

                    if (item.HostEvents != null)
                    {
                        item.HostEvents.HostNameChanged -= Item_HostNameChanged;
                        item.HostEvents.TraceHop -= Item_TraceHop;
                    }
                }
            }

            // The base class is disposed only after every handler has been unhooked.
            base.Dispose();
        }

        /// <summary>
        /// Adds this summary's SessionId to each trace hop it forwards.
        /// </summary>
        private void Item_TraceHop(ITraceEventArgs e)
        {
            if (TraceHop != null)
                TraceHop(SessionId, e);
        }

        private void Item_HostNameChanged(IHostNameResolutionArgs e)
        {
            if (HostNameResolved != null)
                HostNameResolved(e);
        }

        private void _PingObject_CollectionStatusEvent(ICollectorStatusEventArgs e)
        {
            // Closed removes each item of that collector through RemoveHost, which raises
            // HostRemoved per item and unhooks the collector with the last one;
            // CollectorStatusChanged is not raised for Closed.
            if (e.Action == CollectorAction.Closed)
            {
                List<SummaryItem> items;

                lock (_Items)
                    items = _Items.Where(s => s.CollectorID == e.CollectorID).ToList();

                foreach (var item in items)
                {
                    if (item.CollectorID == e.CollectorID)
                        RemoveHost(item);
                }

                return;
            }

            // Paused raises one CollectorPaused change per item of that collector, then forwards
            // the status args, even when the collector has no items here.
            if (e.Action == CollectorAction.Paused)
            {
                List<SummaryItem> items;

                lock (_Items)
                    items = _Items.Where(s => s.CollectorID == e.CollectorID).ToList();

                foreach (var item in items)
                    DataChange(SummaryChangeType.CollectorPaused, item);

                if (CollectorStatusChanged != null)
                    CollectorStatusChanged(e);

                return;
            }

            if (e.Action == CollectorAction.Started)
            {
                // A started collector's TargetHost is tracked first in this mode, so its new item
                // is included in the CollectorStarted changes below; a pair already tracked is
                // skipped by TrackHost.
                if (_RequireEntireDataAggregation)
                {
                    ICollector collector = _PingObject.GetCollectorByID(e.CollectorID);
                    if (collector != null)
                    {
                        TrackHost(collector, collector.TargetHost, 0);
                    }
                }

                List<SummaryItem> items;
                lock (_Items)
                    items = _Items.Where(s => s.CollectorID == e.CollectorID).ToList();

                foreach (var item in items)
                    DataChange(SummaryChangeType.CollectorStarted, item);

                // Actions other than Closed, Paused and Started fall through every branch and
                // raise nothing.
                if (CollectorStatusChanged != null)
                    CollectorStatusChanged(e);
            }
        }

        private void Item_TargetHostChanged(ITargetHostChangedArgs e)
        {
            if (TargetHostChanged != null)
                TargetHostChanged(e);
        }

        /// <summary>
        /// Builds one change for an item, stamped with this SessionId, even when ItemsChanged has
        /// no subscribers.
        /// </summary>
        void DataChange(SummaryChangeType change, ISummaryItem item)
        {
            DataChange dataChange = new DataChange();
            dataChange.Change = change;
            dataChange.CollectorID = item.CollectorID;
            dataChange.HostID = item.HostID;
            dataChange.SetRequestSessionID(SessionId);

            if (ItemsChanged != null)
                ItemsChanged(dataChange);
        }

        public void RemoveAllHostsFromSession(string sessionID)
        {
            // The session ID is mapped to a collector through the ping server; when the collector
            // lookup returns null, nothing is removed.
            string collectorID = _PingObject.GetCollectorIDBySessionID(sessionID);
            ICollector collector = _PingObject.GetCollectorByID(collectorID);
            if (collector == null)
                return;

            SummaryItem[] itemRemove;
            lock (_Items)
                itemRemove = _Items.Where(s => s.CollectorID == collector.CollectorID).ToArray();

            foreach (var item in itemRemove)
                RemoveHost(item);
        }

        /// <summary>
        /// The lookup and the removal take the lock separately; a pair that is not present is
        /// ignored and raises no event.
        /// </summary>
        public void RemoveHost(string collectorID, int hostID)
        {
            SummaryItem item;
            lock (_Items)
                item = _Items.FirstOrDefault(c => c.CollectorID == collectorID && c.HostID == hostID);

            if (item != null)
                RemoveHost(item);
        }

        /// <summary>
        /// Removal unhooks the item's host-level handlers, and the collector-level handlers with the
        /// last item of that collector.
        /// </summary>
        void RemoveHost(SummaryItem item)
        {
            bool lastOfCollector;
            lock (_Items)
            {
                // With (c1,1) and (c1,2) tracked, removing (c1,1) leaves (c1,2), so
                // lastOfCollector is false and c1 stays hooked; removing (c1,2) next unhooks it.
                _Items.RemoveAll(s => s.CollectorID == item.CollectorID && s.HostID == item.HostID);
                lastOfCollector = !_Items.Any(s => s.CollectorID == item.CollectorID);
            }

            // The item's own collector and host events are unhooked, so this works after the
            // collector is gone too.
            ICollector collector = item.Collector;
            IHostEvents hostEvents = item.HostEvents;

            if (hostEvents != null)
            {
                hostEvents.HostNameChanged -= Item_HostNameChanged;
                hostEvents.TraceHop -= Item_TraceHop;
            }

            if (collector != null && lastOfCollector)
            {
                collector.StatusChanged -= _PingObject_CollectionStatusEvent;
                collector.TargetHostChanged -= Item_TargetHostChanged;
                collector.ConfigurationChanged -= Item_ConfigurationChanged;
                collector.TraceIntervalChanged -= Item_TraceIntervalChanged;
            }

            // HostRemoved is raised after the handlers are unhooked.
            if (ItemsChanged != null)
            {
                DataChange dataChange = new DataChange();
                dataChange.Change = SummaryChangeType.HostRemoved;
                dataChange.CollectorID = item.CollectorID;
                dataChange.HostID = item.HostID;
                dataChange.SetRequestSessionID(SessionId);
                ItemsChanged(dataChange);
            }
        }

        /// <summary>
        /// A tracked collector that is not a SessionHandle, or an item not yet filled in, counts as
        /// not requiring the entire data aggregated.
        /// </summary>
        public bool AnyRequireEntireDataAggregation()
        {
            // Returns true as soon as one item's collector reports ShouldPerformPersist, and that
            // call runs while the lock is held.
            lock (_Items)
                return _Items.Any(s => (s.Collector as SessionHandle)?.ShouldPerformPersist() == true);
        }
	}
}
