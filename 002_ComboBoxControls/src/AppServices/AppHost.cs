using System;
using System.Reflection;
using Foundation;

namespace AppServices
{
    /// <summary>
    /// The application's host: its name, the hubs it knows, whether the page features are on,
    /// and the actions that pages ask of the application.
    /// </summary>
    public class AppHost : NSObject
    {
        static readonly AppHost shared = new AppHost();
        static readonly HubRegistry hubs = new HubRegistry();

        /// <summary>
        /// The application's name, shown in window and alert titles.
        /// </summary>
        public static string AppName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name ?? nameof(AppHost);

        public static bool FeatureEnabled { get; set; }

        public static AppHost GetShared() => shared;

        public static HubRegistry GetHubs() => hubs;

        /// <summary>
        /// Raised, with the sender, when a page asks the application to act for it.
        /// </summary>
        public static event Action<object> PageActionRequested;

        public static void RequestPageAction(object sender) => PageActionRequested?.Invoke(sender);

        /// <summary>
        /// Raised on the main thread when the host is asked to act.
        /// </summary>
        public event Action HostActionRequested;

        public void RequestHostAction() => InvokeOnMainThread(() => HostActionRequested?.Invoke());
    }
}
