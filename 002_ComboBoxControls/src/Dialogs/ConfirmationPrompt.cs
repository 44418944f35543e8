using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using G;

namespace f
{
    /// <summary>
    /// The answer to a yes-or-no prompt; A() is true when the user confirmed.
    /// </summary>
    public class gX
    {
        readonly bool confirmed;

        public gX(bool confirmed)
        {
            this.confirmed = confirmed;
        }

        public bool A() => confirmed;
    }

    /// <summary>
    /// Asks a yes-or-no question through the alert service.
    /// </summary>
    public static class gx
    {
        public static async Task<gX> A(string title, string confirmButton, string cancelButton, NSWindow parent, string message)
        {
            bool confirmed = await AlertService.A(parent, new CancellationTokenSource(), NSAlertStyle.Informational, title, message, new[]
            {
                AlertButton<bool>.A(confirmButton, true),
                AlertButton<bool>.A(cancelButton, false)
            });
            return new gX(confirmed);
        }
    }

    /// <summary>
    /// Opens a link with the system.
    /// </summary>
    public static class fP
    {
        public static void A(string url) => NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
    }
}
