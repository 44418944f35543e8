/*
 * Summary identity, target count and permission switches, declared as public fields rather than
 * properties.
 */
namespace SharedWebAPI.Models {
    public class SummaryDTO {
        public string UniqueID;
        public string Name;
        public int TargetCount;
        public bool CanClose;
        public bool CanChangeTargets;
        public bool IsAllTargets;
        public bool Editable;
    }
}
