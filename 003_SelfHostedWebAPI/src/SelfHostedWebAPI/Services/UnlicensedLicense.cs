using Seldevel.Licensing;
using SharedWebAPI.Services;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// The licence of a program the licence server refused: no licensed mode.
    /// </summary>
    public class UnlicensedLicense : ILicense
    {
        public static readonly UnlicensedLicense Instance = new UnlicensedLicense();

        UnlicensedLicense()
        {
        }

        public LicenseStatusMode D()
        {
            return LicenseStatusMode.Unlicensed;
        }
    }

    /// <summary>
    /// Stand-in for the licence server: it refuses every licence.
    /// </summary>
    public class RefusingLicenseService : ILicenseService
    {
    }
}
