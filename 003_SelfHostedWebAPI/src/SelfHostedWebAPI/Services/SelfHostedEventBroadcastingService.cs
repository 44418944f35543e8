/*
 * Pushes SignalR notifications from the server to clients connected to MainHub. General events go
 * to all clients. Collector events go to a group named by the collector id, comment and wisdom
 * events go to that id with a prefix added, and summary trace hops go to a group named by the
 * summary id. No method awaits SendAsync, and when the hub context is null the send is skipped.
 */
using Microsoft.AspNetCore.SignalR;
using SharedWebAPI.Hubs;
using SharedWebAPI.Services;
using System;
using SharedWebAPI.Wisdom;

namespace SelfHostedWebAPI.Services
{
    public class SelfHostedEventBroadcastingService
    {
        private IHubContext<MainHub> _hubContext;

        public SelfHostedEventBroadcastingService(IHubContext<MainHub> hubContext)
        {
            _hubContext = hubContext;
        }

        public void CloudConnectAccountUpdated()
        {
            // The SendAsync task is not awaited, so the caller returns before delivery.
            _hubContext?.Clients.All.SendAsync(SignalRRegistrationConstants.CLOUD_ACCOUNT_CHANGED_MESSAGE);
        }

        public void SummaryListChanged()
        {
            _hubContext?.Clients.All.SendAsync(SignalRRegistrationConstants.SUMMARY_LIST_CHANGED_MESSAGE);
        }

        public void SettingsChanged()
        {
            _hubContext?.Clients.All.SendAsync(SignalRRegistrationConstants.SETTINGS_CHANGED_MESSAGE);
        }

        public void TrialUpdated()
        {
            _hubContext?.Clients.All.SendAsync(SignalRRegistrationConstants.TRIAL_UPDATED_MESSAGE);
        }

        /// <summary>
        /// The trace time is sent in server local time. The send task is passed to Catch with an
        /// empty handler.
        /// </summary>
        public void Coll_TraceHopEvent(SessionIdHolder id, DateTime traceDateTime)
        {
            _hubContext?.Clients.Group(id.CollectorId)
                .SendAsync(SignalRRegistrationConstants.COLLECTOR_TRACEHOP_MESSAGE,
                          id.CollectorId,
                      traceDateTime.ToLocalTime())
                .Catch(ex => { });
        }

        public void CommentChanged(SessionIdHolder id, DateTime commentDateTime, string changeType)
        {
            // This group name is the comment prefix plus the collector id, so it differs from the
            // plain collector-id group that trace hop and signal route messages use.
            _hubContext?.Clients.Group(SignalRRegistrationConstants.COMMENT_GROUP_NOTIFICATION_PREFIX + id.CollectorId)
                .SendAsync(SignalRRegistrationConstants.COMMENT_CHANGED_MESSAGE,
                          id.CollectorId,
                      commentDateTime.ToLocalTime(),
                  changeType)
                .Catch(ex => { });
        }

        public void SignalRouteChanged(SessionIdHolder id)
        {
            _hubContext?.Clients.Group(id.CollectorId).SendAsync(SignalRRegistrationConstants.SIGNAL_ROUTE_CHANGED_MESSAGE, id.CollectorId);
        }

        public void Summary_TraceHopEvent(string webSummaryId, string sessionId, DateTime traceDateTime)
        {
            // Addressed by the summary id, not by a collector. The arguments are the summary id,
            // the session id and the trace time in local time.
            _hubContext?.Clients.Group(webSummaryId)
                .SendAsync(SignalRRegistrationConstants.SUMMARY_TRACEHOP_MESSAGE,
                webSummaryId,
                sessionId,
                traceDateTime.ToLocalTime());
        }

        public void SummaryChanged(string webSummaryId)
        {
            _hubContext?.Clients.All.SendAsync(SignalRRegistrationConstants.SUMMARY_CHANGED_MESSAGE, webSummaryId);
        }

        public void UserUpdated(string userName)
        {
            // Users targets only the connections whose user identifier matches userName.
            _hubContext?.Clients.Users(userName).SendAsync(SignalRRegistrationConstants.USER_UPDATED_MESSAGE);
        }

        public void WisdomTestProgressUpdated(string sessionId, WisdomResult result)
        {
            // The collector id is taken from the session web id so that the group name lines up
            // with the wisdom group prefix plus collector id.
            var collWebId = SessionIdHolder.FromSessionWebId(sessionId);
            var groupName = SignalRRegistrationConstants.WISDOM_GROUP_NOTIFICATION_PREFIX + collWebId.CollectorId;
            _hubContext?.Clients.Groups(groupName)
                .SendAsync(SignalRRegistrationConstants.WISDOM_TEST_PROGRESS_UPDATED_MESSAGE,
                          result);
        }
    }
}
