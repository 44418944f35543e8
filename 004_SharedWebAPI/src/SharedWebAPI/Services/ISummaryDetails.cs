namespace SharedWebAPI.Services
{
    using System.Collections.Generic;
    using Seldevel.Controller;

    /// <summary>
    /// A summary as the summaries list shows it.
    /// </summary>
    public interface ISummaryDetails
    {
        string UniqueID { get; }
        string Name { get; }
        bool Deletable { get; }
        bool IsAllTargets { get; }
        IEnumerable<ISummaryItem> Hosts { get; }
    }

    /// <summary>
    /// The licence server's service. The program's stand-in refuses every licence.
    /// </summary>
    public interface ILicenseService
    {
    }
}
