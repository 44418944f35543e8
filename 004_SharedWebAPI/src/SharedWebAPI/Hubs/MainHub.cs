/*
 * Exposes an authorized SignalR hub through which browser clients subscribe to change
 * notifications and call request/response operations on traces, sessions, agents and cloud connect
 * data. Every hub method hands the current connection Context to the account service. Most then
 * forward their arguments to either the registration service (subscriptions and connection
 * lifecycle) or the web data service (queries and actions), and return that result unchanged or
 * converted to an array. Subscriptions are keyed by Context.ConnectionId, so they belong to the
 * calling connection. SetSessionStartValues is the one method with its own logic: it rebuilds a
 * ClaimsIdentity in Context.Items from client-supplied values and then replays the connection
 * setup so the registration service sees them.
 */
using App.Resources;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Seldevel.Controller;

namespace SharedWebAPI.Hubs
{
    /// <summary>
    /// The class-level Authorize attribute rejects unauthenticated callers on every method;
    /// DeleteAgent and PerformSessionListCommand add named policies on top of it.
    /// </summary>
    [Authorize]
    public class MainHub : Hub
    {
        /// <summary>
        /// Injected services; the hub keeps no per-client state of its own beyond what SignalR
        /// holds in Context.
        /// </summary>
        private readonly ISignalRRegistrationService _eventRegistrationService;
        private readonly IWebDataService _webDataService;
        private readonly IAccountService _accountService;

        public MainHub(ISignalRRegistrationService eventRegistrationService,
                        IWebDataService webDataService,
                        IAccountService accountService)
        {
            _eventRegistrationService = eventRegistrationService;
            _webDataService = webDataService;
            _accountService = accountService;
        }

        /// <summary>
        /// Must run before any service call in a hub method, because this is where the account
        /// service is given the Context of the current invocation, and SignalR supplies a different
        /// Context for each connection.
        /// </summary>
        private void PopulateDepedendenciesWithContext()
        {
            _accountService.UseHubContext(Context);
        }

        #region Client Registration

        /// <summary>
        /// Subscribes the calling connection to trace hop changes for one summary; the key is the
        /// ConnectionId rather than the user, so a user with two open connections is registered
        /// once per connection.
        /// </summary>
        public async Task RegisterForChangesToSummary(string summaryID)
        {
            PopulateDepedendenciesWithContext();

            await _eventRegistrationService.RegisterToSummaryTraceHops(Context.ConnectionId, summaryID);
        }

        public async Task UnregisterForChangesToSummary(string summaryID)
        {
            PopulateDepedendenciesWithContext();

            await _eventRegistrationService.UnregisterForSummaryTraceHops(Context.ConnectionId, summaryID);
        }

        /// <summary>
        /// The sample, comment and wisdom subscriptions below follow the same pattern keyed by a
        /// session host ID, and each Register call has a matching Unregister taking the same ID.
        /// </summary>
        public async Task RegisterForNewSamples(string session_host_ID)
        {
            PopulateDepedendenciesWithContext();

            await _eventRegistrationService.RegisterForNewSamples(Context.ConnectionId, session_host_ID);
        }

        public async Task UnregisterForNewSamples(string session_host_id)
        {
            PopulateDepedendenciesWithContext();

            await _eventRegistrationService.UnregisterForNewSamples(Context.ConnectionId, session_host_id);
        }

        public async Task RegisterForComments(string session_host_ID)
        {
            PopulateDepedendenciesWithContext();

            await _eventRegistrationService.RegisterForComments(Context.ConnectionId, session_host_ID);
        }

        public async Task UnregisterForComments(string session_host_id)
        {
            PopulateDepedendenciesWithContext();

            await _eventRegistrationService.UnregisterForComments(Context.ConnectionId, session_host_id);
        }

        public async Task RegisterForWisdom(string session_host_ID)
        {
            PopulateDepedendenciesWithContext();

            await _eventRegistrationService.RegisterForWisdom(Context.ConnectionId, session_host_ID);
        }
        public async Task UnregisterForWisdom(string session_host_ID)
        {
            PopulateDepedendenciesWithContext();

            await _eventRegistrationService.UnregisterForWisdom(Context.ConnectionId, session_host_ID);
        }

        #endregion Client Registration

        #region method overrides

        /// <summary>
        /// The registration service sees the new connection before base.OnConnectedAsync runs;
        /// SetSessionStartValues calls this method again to replay the setup after changing
        /// Context.Items.
        /// </summary>
        public override async Task OnConnectedAsync()
        {
            PopulateDepedendenciesWithContext();
            await _eventRegistrationService.OnConnectedAsync(Context);
            await base.OnConnectedAsync();
        }

        /// <summary>
        /// SignalR passes a null exception for a clean client disconnect and a non-null one when
        /// the connection ended with an error; it is forwarded to both the registration service and
        /// the base class.
        /// </summary>
        public override async Task OnDisconnectedAsync(Exception exception)
        {
            PopulateDepedendenciesWithContext();
            await _eventRegistrationService.OnDisconnectedAsync(Context, exception);
            await base.OnDisconnectedAsync(exception);
        }

        #endregion method overrides

        #region Widget Methods

        public async Task<DataPointBucketResult> DataPointBuckets(string targetId, DateTime startTime, DateTime endTime, double periodSeconds, bool includeJitter)
        {
            PopulateDepedendenciesWithContext();

            return await _webDataService.DataPointBuckets(targetId, startTime, endTime, periodSeconds, includeJitter);
        }

        public async Task<CommentDTO[]> GetComments(string targetId, DateTime startTime, DateTime endTime)
        {
            PopulateDepedendenciesWithContext();

            // ToArray materialises the sequence returned by the service, so the client is sent a
            // fixed array.
            return (await _webDataService.GetCommentsForSession(targetId, startTime, endTime)).ToArray();
        }

        #endregion Widget_Methods

        #region Get_Methods

        public ColumnDefDTO[] ColumnDefs(string uniqueID)
        {
            PopulateDepedendenciesWithContext();

            return _webDataService.GetColumnDefs(uniqueID);
        }

        public async Task<TraceGraphRowsDTO> TraceGraphRows(IRowUpdateRequest[] requests, string[] columnNames, ListType listType, string uniqueID)
        {
            PopulateDepedendenciesWithContext();

            return await _webDataService.BuildTraceGraphRowsDTO(requests, columnNames, listType, uniqueID);
        }

        /// <summary>
        /// traceInterval and agentID may be null and are passed through unchanged, leaving any
        /// defaulting to the web data service; the string the service returns goes straight back to
        /// the caller.
        /// </summary>
        public async Task<string> StartTrace(string target, string configId, int? traceInterval, long? agentID)
        {
            PopulateDepedendenciesWithContext();

            return await _webDataService.CreateNewTrace(target, configId, traceInterval, agentID);
        }

        public async Task<string> ResetAndRestart(string webId)
        {
            PopulateDepedendenciesWithContext();
            return await _webDataService.ResetAndRestart(webId);

        }

        public async Task ResetAndRestartForSummary(string[] webIds, string summaryId)
        {
            PopulateDepedendenciesWithContext();
            await _webDataService.ResetAndRestartForSummary(webIds, summaryId);
        }

        public async Task AddToSummary(string summaryId, string sessionId)
        {
            PopulateDepedendenciesWithContext();
            await _webDataService.AddToSummary(summaryId, sessionId);
        }

        public DisplaySettingsDTO DisplaySettings(string configId)
        {
            PopulateDepedendenciesWithContext();

            // A null or empty configId falls back to the default configuration ID, so
            // DisplaySettings(null) and DisplaySettings("") both return the settings for that
            // default.
            if (string.IsNullOrEmpty(configId))
            {
                configId = _webDataService.GetDefaultConfigID();
            }

            return _webDataService.GetDisplaySettings(configId);
        }

        public bool GetIsMagneto()
        {
            PopulateDepedendenciesWithContext();

            return _webDataService.GetIsMagneto();
        }

        #endregion Get_Methods

        #region Action_Methods

        public async Task TraceFinalHopOnly(string[] ids)
        {
            PopulateDepedendenciesWithContext();

            await _webDataService.TraceFinalHopOnly(ids);
        }

        public async Task ReresolveHost(string id)
        {
            PopulateDepedendenciesWithContext();

            await _webDataService.ReresolveHost(id);
        }

        public async Task UpdateHostValue(string id, string valueName, string value)
        {
            PopulateDepedendenciesWithContext();

            await _webDataService.UpdateHostValue(id, valueName, value);
        }

        public async Task<SentinelDTO[]> GetAgents()
        {
            PopulateDepedendenciesWithContext();

            var agents = await _webDataService.GetAgentsListWithDetails();
            // The null-conditional keeps a null agent list from throwing; in that case the client
            // receives null rather than an empty array.
            return agents?.ToArray();
        }
        public async Task CreateAgent(string name)
        {
            PopulateDepedendenciesWithContext();

            await _webDataService.CreateAgent(name);
        }

        /// <summary>
        /// Callers must satisfy the TargetManagement policy in addition to being authenticated.
        /// </summary>
        [Authorize("TargetManagement")]
        public async Task DeleteAgent(string sentinelId, bool shouldUninstall)
        {
            PopulateDepedendenciesWithContext();

            await _webDataService.DeleteAgent(sentinelId, shouldUninstall);
        }


        public async Task ForceReconnect(string sentinelId)
        {
            PopulateDepedendenciesWithContext();

            await _webDataService.ForceReconnect(sentinelId);
        }

        public async Task<string> CreateSummary(string desc)
        {
            PopulateDepedendenciesWithContext();

            return await _webDataService.CreateSummary(desc);
        }

        public async Task<string> AgentDownloadLink(string agentId)
        {
            PopulateDepedendenciesWithContext();

            return await _webDataService.AgentDownloadLink(agentId);
        }

        public bool GetDisplayCloudConnectPage()
        {
            PopulateDepedendenciesWithContext();

            return _webDataService.GetDisplayCloudConnectPage();
        }


        #endregion Action_Methods

        #region new_Action_Methods

        public async Task UpdateSentinelName(string sentinelID, string newName)
        {
            PopulateDepedendenciesWithContext();

            await _webDataService.UpdateSentinelName(sentinelID, newName);
        }


        public void SendSupportTicket(string name, string email, string problem, string webClientLog)
        {
            PopulateDepedendenciesWithContext();
            _webDataService.SendSupportTicket(name, email, problem, webClientLog);
        }

        #endregion new_Action_Methods

        #region Cloud_Connect

        public async Task<CloudConnectEntitlementAndUsage> GetCloudConnectEntitlement()
        {
            PopulateDepedendenciesWithContext();

            return await _webDataService.GetCloudConnectEntitlement();
        }

        public async Task<WebSessionSnapshot[]> GetSessionsList()
        {
            PopulateDepedendenciesWithContext();
            
            return await _webDataService.GetSessionsList();
        }

        public async Task<long> GetSampleCountForSession(string sessionID, int pingServerId)
        {
            PopulateDepedendenciesWithContext();
            
            return await _webDataService.GetSampleCountForSession(sessionID, pingServerId);
        }

        /// <summary>
        /// Callers must satisfy the SessionManagement policy in addition to being authenticated.
        /// </summary>
        [Authorize(Policy = "SessionManagement")]
        public async Task PerformSessionListCommand(SessionListCommand command)
        {
            PopulateDepedendenciesWithContext();

            await _webDataService.PerformSessionListCommand(command);
        }


        /// <summary>
        /// Makes the same service call as GetCloudConnectEntitlement, so both hub method names
        /// return the same result.
        /// </summary>
        public async Task<CloudConnectEntitlementAndUsage> GetEntitledAndRunningSessionCountForMagnetosAccount()
        {
            PopulateDepedendenciesWithContext();

            return await _webDataService.GetCloudConnectEntitlement();
        }

        public async Task SetSessionStartValues(Dictionary<string, string> startValues)
        {
            // Reads any identity stored earlier under the key from StringTable.GetString163(); an
            // entry that exists but is not a ClaimsIdentity yields null through the as cast.
            var id = Context.Items.TryGetValue(StringTable.GetString163(), out var values) ? values as ClaimsIdentity : null;


            // Removing the old identity first means an empty startValues clears earlier start
            // values instead of keeping them; an entry under the key that is not a ClaimsIdentity
            // is not removed here.
            if(id != null)
            {
                Context.Items.Remove(StringTable.GetString163());
            }

            // startValues must not be null, since Count is read directly. Each key becomes a claim
            // type and its value the claim value; for example {"a":"1","b":"2"} yields two claims
            // on an identity labelled with the same key that is used in Context.Items.
            if(startValues.Count > 0)
            {
                id = new ClaimsIdentity();

                id.Label = StringTable.GetString163();
                foreach (var kvp in startValues)
                {
                    id.AddClaim(new Claim(kvp.Key, kvp.Value));
                }

                // The indexer adds or overwrites, so the new identity replaces whatever was stored
                // under the key.
                Context.Items[StringTable.GetString163()] = id;
            }			

            PopulateDepedendenciesWithContext();
            // Replaying OnConnectedAsync lets the registration service process the connection
            // again with the new identity in Context.Items; it also runs base.OnConnectedAsync a
            // second time for this connection.
            await OnConnectedAsync();
        }

        #endregion Cloud_Connect

    }
}
