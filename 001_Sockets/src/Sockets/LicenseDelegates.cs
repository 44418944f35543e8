/*
 * Declares three callbacks with the same shape, each receiving one license.
 */
using Seldevel.Licensing;

namespace Sockets
{
    public delegate void LicenseChanged(ILicense license);

    public delegate void LicenseRefreshed(ILicense license);

    public delegate void LicenseExpired(ILicense license);
}
