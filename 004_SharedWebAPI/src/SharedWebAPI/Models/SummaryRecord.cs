using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.Controller;

namespace SharedWebAPI.Models {
    /// <summary>
    /// A summary of the engine: G() its name, C() its items, f() whether it holds every running
    /// target, A() adds a collector's host to it.
    /// </summary>
    public class SummaryRecord {
        readonly ISummary _Summary;

        public SummaryRecord(ISummary summary) {
            _Summary = summary;
        }

        public string G() {
            return _Summary.Name;
        }

        public IEnumerable<ISummaryItem> C() {
            return _Summary.Items?.ToList() ?? new List<ISummaryItem>();
        }

        public bool f() {
            return _Summary.IncludeRunning;
        }

        public Task A(string collectorId, int hostId) {
            return _Summary.AddHost(collectorId, hostId);
        }
    }
}
