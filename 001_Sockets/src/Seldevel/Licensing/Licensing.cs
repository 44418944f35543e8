namespace Seldevel.Licensing
{
    public interface ILicense
    {
    }

    public enum LicenseStatusMode
    {
    }
}
