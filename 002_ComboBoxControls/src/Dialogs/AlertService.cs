using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using AppServices;

namespace Dialogs
{
    /// <summary>
    /// An alert waiting for its answer: what it shows and the titles of its buttons.
    /// </summary>
    public class OpenAlert
    {
        readonly Action<int> answer;

        internal OpenAlert(NSWindow parent, NSAlertStyle style, string title, string message, string[] buttons, Action<int> answer)
        {
            Parent = parent;
            Style = style;
            Title = title;
            Message = message;
            Buttons = buttons;
            this.answer = answer;
        }

        public NSWindow Parent { get; }
        public NSAlertStyle Style { get; }
        public string Title { get; }
        public string Message { get; }
        public string[] Buttons { get; }

        public void Answer(string button)
        {
            int index = Array.IndexOf(Buttons, button);
            if (index < 0)
                throw new ArgumentException("The alert has no button " + button);
            answer(index);
        }
    }

    /// <summary>
    /// Shows alerts and hands back the value of the button that answers each. Open alerts are
    /// listed and announced through Shown; whoever shows them answers through OpenAlert.Answer.
    /// </summary>
    public static class AlertService
    {
        static readonly List<OpenAlert> open = new List<OpenAlert>();

        public static event Action<OpenAlert> Shown;

        public static OpenAlert[] Open
        {
            get
            {
                lock (open)
                    return open.ToArray();
            }
        }

        /// <summary>
        /// Completes with the chosen button's value, or is cancelled through the token source;
        /// either way the alert closes once.
        /// </summary>
        public static Task<T> ShowAsync<T>(NSWindow parent, CancellationTokenSource cancellation, NSAlertStyle style, string title, string message, AlertButton<T>[] buttons)
        {
            var result = new TaskCompletionSource<T>();
            OpenAlert alert = null;
            var registration = default(CancellationTokenRegistration);
            alert = new OpenAlert(parent, style, title, message, buttons.Select(b => b.Title).ToArray(), index =>
            {
                if (Close(alert))
                {
                    registration.Dispose();
                    result.TrySetResult(buttons[index].Value);
                }
            });
            lock (open)
                open.Add(alert);
            if (cancellation != null)
                registration = cancellation.Token.Register(() =>
                {
                    if (Close(alert))
                        result.TrySetCanceled();
                });
            Shown?.Invoke(alert);
            return result.Task;
        }

        /// <summary>
        /// Shows a message with a single button.
        /// </summary>
        public static void ShowMessage(string message)
        {
            ShowAsync(null, null, NSAlertStyle.Informational, AppHost.AppName, message, new[] { AlertButton<bool>.Create("OK", true) });
        }

        static bool Close(OpenAlert alert)
        {
            lock (open)
                return open.Remove(alert);
        }
    }
}
