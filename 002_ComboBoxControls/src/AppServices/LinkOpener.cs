using AppKit;
using Foundation;

namespace AppServices
{
    /// <summary>
    /// Opens a link with the system.
    /// </summary>
    public static class LinkOpener
    {
        public static void Open(string url) => NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
    }
}
