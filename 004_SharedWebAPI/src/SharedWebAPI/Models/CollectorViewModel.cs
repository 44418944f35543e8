using Seldevel.Controller;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// A collector as the web screens show it; GetCollectorID() is its id.
    /// </summary>
    public class CollectorViewModel
    {
        readonly ICollector _Collector;

        public CollectorViewModel(ICollector collector)
        {
            _Collector = collector;
        }

        public string GetCollectorID()
        {
            return _Collector.CollectorID;
        }
    }

    /// <summary>
    /// A summary as the web screens show it.
    /// </summary>
    public class SummaryInfo : SummaryRecord
    {
        public SummaryInfo(ISummary summary) : base(summary)
        {
        }

    }
}
