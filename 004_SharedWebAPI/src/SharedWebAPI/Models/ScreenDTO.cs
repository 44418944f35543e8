/*
 * Carries a screen's HTML together with its traits as one serialized string.
 */
namespace SharedWebAPI.Models {
    public class ScreenDTO {
        public string html { get; set; }
        public string serializedTraits { get; set; }
    }
}
