using System.Threading;
using System.Threading.Tasks;
using AppKit;

namespace Dialogs
{
    /// <summary>
    /// The answer to a yes-or-no prompt; IsConfirmed() is true when the user confirmed.
    /// </summary>
    public class ConfirmationResult
    {
        readonly bool confirmed;

        public ConfirmationResult(bool confirmed)
        {
            this.confirmed = confirmed;
        }

        public bool IsConfirmed() => confirmed;
    }

    /// <summary>
    /// Asks a yes-or-no question through the alert service.
    /// </summary>
    public static class ConfirmationPrompt
    {
        public static async Task<ConfirmationResult> ShowAsync(string title, string confirmButton, string cancelButton, NSWindow parent, string message)
        {
            bool confirmed = await AlertService.ShowAsync(parent, new CancellationTokenSource(), NSAlertStyle.Informational, title, message, new[]
            {
                AlertButton<bool>.Create(confirmButton, true),
                AlertButton<bool>.Create(cancelButton, false)
            });
            return new ConfirmationResult(confirmed);
        }
    }
}
