using System.Collections.Generic;
using Seldevel.Controller;
using SharedWebAPI.Services;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// What the summary list shows of an engine summary; the summary of all running traces can't
    /// be deleted.
    /// </summary>
    public class SummaryDetails : ISummaryDetails
    {
        readonly ISummary _summary;

        public SummaryDetails(ISummary summary)
        {
            _summary = summary;
        }

        public string UniqueID => _summary.SessionId;

        public string Name => _summary.Name;

        public bool Deletable => !_summary.IncludeRunning;

        public bool IsAllTargets => _summary.IncludeRunning;

        public IEnumerable<ISummaryItem> Hosts => _summary.Items;
    }
}
