/*
 * Adds a summary's name, close permission, all-targets switch and host count to the shared grid
 * details.
 */
namespace SharedWebAPI.Models {
    public class SummaryDetailsDTO : GridDetailsDTO {
        public string SummaryName { get; set; }
        public bool CanClose { get; set; }
        public bool IsAllTargets { get; set; }
        public int HostCount { get; set; }
    }
}
