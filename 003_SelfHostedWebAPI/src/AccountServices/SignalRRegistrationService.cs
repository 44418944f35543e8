/*
 * Adds and removes SignalR connections to and from MainHub groups so that clients receive comment,
 * new-sample, trace-hop and wisdom notifications. Session web ids are parsed with SessionIdHolder,
 * and trace ids with SentinelQuery. The register methods for comments, samples and summary traces
 * first confirm the target through SelfHostedDataService, then join the group. Group names come
 * from a prefix plus the collector id, from GetGroupId, or from the raw trace id. A removal only
 * affects the group whose name matches exactly.
 */
using Microsoft.AspNetCore.SignalR;
using SelfHostedWebAPI.Services;
using SharedWebAPI.Hubs;
using SharedWebAPI.Services;
using SharedWebAPI.Models;
using StringStore;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;

namespace AccountServices
{
    public class SignalRRegistrationService : ISignalRRegistrationService
    {
		private readonly IHubContext<MainHub> _mainHub;
		private readonly SelfHostedDataService _dataService;

		public SignalRRegistrationService(IHubContext<MainHub> mainHub, SelfHostedDataService dataService)
		{
			_mainHub = mainHub;
			_dataService = dataService;
		}

		public async Task RegisterForComments(string connectionID, string sessionId)
		{
			// Decodes the web session id; its CollectorId is used both for the existence lookup
			// and for the comment group name.
			var id = SessionIdHolder.FromSessionWebId(sessionId);
			var collector = await _dataService.GetCollectorBySessionId(id.CollectorId);
			// A missing collector throws NotFoundException with the raw session id appended,
			// before any group is touched.
			if (collector == null)
				throw new NotFoundException(StringTable.GetString109() + sessionId);

			// A null or empty connection id still passes validation but joins no group, so the
			// call then only checks that the session exists.
			if (!String.IsNullOrEmpty(connectionID))
				await _mainHub.Groups.AddToGroupAsync(connectionID, SignalRRegistrationConstants.COMMENT_GROUP_NOTIFICATION_PREFIX + id.CollectorId);
		}

		public async Task RegisterToSummaryTraceHops(string connectionID, string traceUniqueID)
		{
			var id = SentinelQuery.Create(traceUniqueID);

			// Only these two id kinds are checked; any other kind skips validation and goes
			// straight to joining.
			if (id.GetKind() == IdKind.SentinelUniqueID)
			{
				var summary = await _dataService.GetSummary(id.GetSentinelId());
				if (summary == null)
					throw new Exception(StringTable.GetString124());
			}
			else if (id.GetKind() == IdKind.AgentUniqueID)
			{
				var agents = await _dataService.GetAgentsListWithDetails();
				// An agent id not among the known agents returns quietly without joining, while a
				// missing summary throws.
				if (agents.All(a => a.UniqueID != id.GetAgentId()))
					return;
			}
            // The group is named by the unparsed trace id, the same string
            // UnregisterForSummaryTraceHops removes.
            await _mainHub.Groups.AddToGroupAsync(connectionID, traceUniqueID);
		}

		public async Task RegisterForNewSamples(string connectionID, string sessionId)
		{
			var id = SessionIdHolder.FromSessionWebId(sessionId);
			var collector = await _dataService.GetCollectorBySessionId(id.CollectorId);
			if(collector == null)
				throw new NotFoundException(StringTable.GetString109() + sessionId);

			if (!String.IsNullOrEmpty(connectionID))
				await _mainHub.Groups.AddToGroupAsync(connectionID, id.GetGroupId());
		}

		public async Task UnregisterForComments(string connectionID, string sessionId)
		{
			var id = SessionIdHolder.FromSessionWebId(sessionId);
			await _mainHub.Groups.RemoveFromGroupAsync(connectionID, SignalRRegistrationConstants.COMMENT_GROUP_NOTIFICATION_PREFIX + id.CollectorId);
		}

		public async Task UnregisterForSummaryTraceHops(string connectionID, string traceUniqueID)
		{
            await _mainHub.Groups.RemoveFromGroupAsync(connectionID, traceUniqueID);
		}

		public async Task UnregisterForNewSamples(string connectionID, string sessionId)
		{
			await _mainHub.Groups.RemoveFromGroupAsync(connectionID, sessionId);
		}

        public async Task RegisterForWisdom(string connectionID, string sessionId)
        {
            var id = SessionIdHolder.FromSessionWebId(sessionId);
            await _mainHub.Groups.AddToGroupAsync(connectionID, StringTable.GetString39() + id.CollectorId);
        }

        public async Task UnregisterForWisdom(string connectionID, string sessionId)
        {
            var id = SessionIdHolder.FromSessionWebId(sessionId);
            await _mainHub.Groups.RemoveFromGroupAsync(connectionID, StringTable.GetString39() + id.CollectorId);
        }

        /// <summary>
        /// No per-connection state is kept, so connect and disconnect complete at once.
        /// </summary>
        public Task OnConnectedAsync(HubCallerContext context)
        {
            return Task.CompletedTask;
        }

        public Task OnDisconnectedAsync(HubCallerContext context, Exception exception)
        {
            return Task.CompletedTask;
        }
    }
}
