using Seldevel.Persistence;

namespace Seldevel.Controller
{
    /// <summary>
    /// How a collector probes: the configuration it runs under, the probe timeout and payload, the
    /// deepest hop it traces, and whether its session is kept.
    /// </summary>
    public class PacketGenConfig
    {
        public string ConfigID { get; set; }

        public int TimeoutMs { get; set; } = 2000;

        public int PayloadSize { get; set; } = 32;

        public int MaxHops { get; set; } = 30;

        public SessionPersistenceMode PersistenceMode { get; set; }

        public bool ShouldPerformPersist
        {
            get { return PersistenceMode == SessionPersistenceMode.PersistLocally; }
        }
    }
}
