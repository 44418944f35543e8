namespace Seldevel.Settings
{
    public class ClientSettings
    {
    }

    public class ServerSettings
    {
    }

    public class ServerConfiguration
    {
    }

    public class ClientConfiguration
    {
    }

    public class GeneralSettings
    {
    }

    public class DisplaySettings
    {
    }

    public class LayoutInfo
    {
    }
}
