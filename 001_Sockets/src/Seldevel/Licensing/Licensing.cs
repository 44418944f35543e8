namespace Seldevel.Licensing
{
    public interface ILicense
    {
        /// <summary>
        /// The mode this licence grants.
        /// </summary>
        LicenseStatusMode D();
    }

    /// <summary>
    /// Ordered from least to most granted, so a mode grants every mode below it.
    /// </summary>
    public enum LicenseStatusMode
    {
        Unlicensed,
        Trial,
        Licensed
    }
}
