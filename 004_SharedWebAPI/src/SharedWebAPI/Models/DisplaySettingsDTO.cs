namespace SharedWebAPI.Models {
    /// <summary>
    /// The graph scale and the warning and bad latency levels of a configuration, in milliseconds.
    /// </summary>
    public class DisplaySettingsDTO {
        public int Scale { get; set; }
        public int Warn { get; set; }
        public int Bad { get; set; }
    }
}
