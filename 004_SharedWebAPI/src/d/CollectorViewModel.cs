using System.Collections.Generic;
using System.Linq;
using Seldevel.Controller;

namespace d
{
    /// <summary>
    /// A collector as the web screens show it; K() is its id.
    /// </summary>
    public class CollectorViewModel
    {
        readonly ICollector _Collector;

        public CollectorViewModel(ICollector collector)
        {
            _Collector = collector;
        }

        public string K()
        {
            return _Collector.CollectorID;
        }
    }

    /// <summary>
    /// A summary as the web screens show it: G() its name, C() its items, f() whether it holds
    /// every running target.
    /// </summary>
    public class SummaryInfo
    {
        readonly ISummary _Summary;

        public SummaryInfo(ISummary summary)
        {
            _Summary = summary;
        }

        public string G()
        {
            return _Summary.Name;
        }

        public IEnumerable<ISummaryItem> C()
        {
            return _Summary.Items?.ToList() ?? new List<ISummaryItem>();
        }

        public bool f()
        {
            return _Summary.IncludeRunning;
        }

        /// <summary>
        /// Adds a collector's host to the summary.
        /// </summary>
        public System.Threading.Tasks.Task A(string collectorID, int hostID)
        {
            _Summary.AddHost(collectorID, hostID);
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
