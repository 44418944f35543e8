namespace Seldevel.Sidekick
{
    /// <summary>
    /// A target the background helper found.
    /// </summary>
    public class SidekickTargetDefinition
    {
    }
}
