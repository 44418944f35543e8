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
    /// A summary as the web screens show it.
    /// </summary>
    public class SummaryInfo : SharedWebAPI.Models.SummaryRecord
    {
        public SummaryInfo(ISummary summary) : base(summary)
        {
        }

    }
}
