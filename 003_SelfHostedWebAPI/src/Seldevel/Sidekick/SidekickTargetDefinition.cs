namespace Seldevel.Sidekick
{
    /// <summary>
    /// A target the background helper found (Name, Address, Kind), where its trace goes
    /// (TraceTarget, which a setting may point at this machine) and the session and summary that
    /// hold the trace.
    /// </summary>
    public class SidekickTargetDefinition
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Kind { get; set; }
        public string TraceTarget { get; set; }
        public string SessionID { get; set; }
        public string SummaryID { get; set; }
    }
}
