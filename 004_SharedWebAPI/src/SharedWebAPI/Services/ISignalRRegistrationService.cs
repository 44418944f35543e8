/*
 * Declares per-connection subscribe and unsubscribe calls for comments, summary trace hops, new
 * samples and wisdom, plus hooks for a SignalR connection opening and closing.
 */
namespace SharedWebAPI.Services
{
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.SignalR;
    
    public interface ISignalRRegistrationService
    {
        Task RegisterForComments(string connectionId, string webSessionId);
        Task RegisterToSummaryTraceHops(string connectionId, string webSummaryId);
        Task RegisterForNewSamples(string connectionId, string session_host_id);
        Task UnregisterForComments(string connectionId, string webSessionId);
        Task UnregisterForSummaryTraceHops(string connectionId, string summaryId);
        Task UnregisterForNewSamples(string connectionId, string sessionId);
        Task RegisterForWisdom(string connectionId, string session_host_ID);
        Task UnregisterForWisdom(string connectionId, string session_host_ID);
        Task OnConnectedAsync(HubCallerContext context);
        /// <summary>
        /// ex mirrors Hub.OnDisconnectedAsync, where SignalR passes null when the connection closed
        /// without error.
        /// </summary>
        Task OnDisconnectedAsync(HubCallerContext context, System.Exception ex);
    }
}
