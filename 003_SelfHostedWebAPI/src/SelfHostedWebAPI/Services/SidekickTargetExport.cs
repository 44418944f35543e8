/*
 * Holds a sidekick target definition together with its share URL for export.
 */
using Seldevel.Sidekick;

namespace SelfHostedWebAPI.Services
{
    public class SidekickTargetExport
    {
        public SidekickTargetDefinition TargetDefinition { get; set; }
        public string ShareUrl { get; set; }
    }
}
