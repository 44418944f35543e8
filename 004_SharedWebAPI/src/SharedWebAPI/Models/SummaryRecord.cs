using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.Controller;

namespace SharedWebAPI.Models {
    /// <summary>
    /// A summary of the engine: GetName() its name, GetItems() its items, IncludesRunning() whether it
    /// holds every running target, AddHost() adds a collector's host to it.
    /// </summary>
    public class SummaryRecord {
        readonly ISummary _Summary;

        public SummaryRecord(ISummary summary) {
            _Summary = summary;
        }

        public string GetName() {
            return _Summary.Name;
        }

        public IEnumerable<ISummaryItem> GetItems() {
            return _Summary.Items?.ToList() ?? new List<ISummaryItem>();
        }

        public bool IncludesRunning() {
            return _Summary.IncludeRunning;
        }

        public Task AddHost(string collectorId, int hostId) {
            return _Summary.AddHost(collectorId, hostId);
        }
    }
}
