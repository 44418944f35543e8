using StringStore;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// The names of the hub's messages to its clients and of its notification groups.
    /// </summary>
    public static class SignalRRegistrationConstants
    {
        public const string CLOUD_ACCOUNT_CHANGED_MESSAGE = "CloudAccountChanged";
        public const string SUMMARY_LIST_CHANGED_MESSAGE = "SummaryListChanged";
        public const string SETTINGS_CHANGED_MESSAGE = "SettingsChanged";
        public const string TRIAL_UPDATED_MESSAGE = "TrialUpdated";
        public const string COLLECTOR_TRACEHOP_MESSAGE = "CollectorTraceHop";
        public const string COMMENT_CHANGED_MESSAGE = "CommentChanged";
        public const string SIGNAL_ROUTE_CHANGED_MESSAGE = "RouteChanged";
        public const string SUMMARY_TRACEHOP_MESSAGE = "SummaryTraceHop";
        public const string SUMMARY_CHANGED_MESSAGE = "SummaryChanged";
        public const string USER_UPDATED_MESSAGE = "UserUpdated";
        public const string WISDOM_TEST_PROGRESS_UPDATED_MESSAGE = "WisdomTestProgressUpdated";

        public const string COMMENT_GROUP_NOTIFICATION_PREFIX = "comments:";

        /// <summary>
        /// The registration service names the wisdom group with its own string; both must agree.
        /// </summary>
        public static readonly string WISDOM_GROUP_NOTIFICATION_PREFIX = StringTable.GetString39();
    }
}
