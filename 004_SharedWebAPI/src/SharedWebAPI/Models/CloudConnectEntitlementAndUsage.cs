namespace SharedWebAPI.Models {
    /// <summary>
    /// How many traces the account may run against how many run now.
    /// </summary>
    public class CloudConnectEntitlementAndUsage {
        public int ActiveTraces { get; set; }
        public int EntitledTraces { get; set; }
    }
}
