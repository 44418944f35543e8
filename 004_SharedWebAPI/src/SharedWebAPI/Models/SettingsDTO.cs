/*
 * Pairs a settings entry's id with its name in lowercase-named properties.
 */
namespace SharedWebAPI.Models {
    public class SettingsDTO {
        public string id { get; set; }
        public string name { get; set; }
    }
}
