/*
 * Declares an empty enumeration; it has no named values beyond the default zero.
 */
namespace Seldevel.Common
{
    public enum ProductOS
    {
    }
}
