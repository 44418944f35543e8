/*
 * Exposes an HTTP command surface under the "cmd" route. Each action forwards its request to the
 * injected IWebDataService and returns either the service's result or true. The controller holds
 * no state besides that service reference, so any required call order is left to the service. The
 * exception is NewSummary, which creates a summary before it may add a host to it. Most
 * state-changing actions are GET requests with query parameters. The comment actions use PUT,
 * DELETE and PATCH, and the support requests use POST with the client log in the body.
 */
using App.Resources;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ScreenService;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace SharedWebAPI.Controllers
{
    /// <summary>
    /// The class-level Authorize requires an authenticated caller for every action. Action-level
    /// policies such as TargetManagement are checked in addition to it, not instead of it.
    /// </summary>
    [Route("cmd")]
    [ApiController]
    [Authorize]
    public class CommandController : Microsoft.AspNetCore.Mvc.ControllerBase
    {
        /// <summary>
        /// The only field, supplied through constructor injection. Every action goes through it.
        /// </summary>
        private readonly IWebDataService _webDataService;

        public CommandController(IWebDataService webDataService)
        {
            _webDataService = webDataService;
        }

        [Route("getscreen")]
        [HttpGet]
        public ScreenDTO GetScreen(string screenName)
        {
            // Passes the requested screen name together with a value from StringTable, and returns
            // the service's ScreenDTO unchanged.
            return _webDataService.LoadSettingsPage(screenName, StringTable.GetString16());
        }

        [Route("getagentlist")]
        [HttpGet]
        public async Task<IEnumerable<SentinelDTO>> GetAgentList()
        {
            // Same service call as getAgentsListWithDetails further down, exposed here as
            // IEnumerable under a different route.
            return await _webDataService.GetAgentsListWithDetails();
        }

        [Route("getsettingslist")]
        [HttpGet]
        public List<SettingsDTO> GetSettingsList()
        {
            return _webDataService.GetConfigurations();
        }

        [Authorize("AlertsManagement")]
        [Route("getpage")]
        [HttpGet]
        public async Task<IScreenResponse> GetPage(string screenName, string requestParams, string workingState, string editableSettings)
        {
            // All four strings are bound from the query and passed through unchanged. Only callers
            // meeting the AlertsManagement policy reach this.
            return await _webDataService.GetPage(screenName, requestParams, workingState, editableSettings);
        }

        [Authorize("SummaryManagement")]
        [Route("newsummary")]
        [HttpGet]
        public async Task<SummaryDTO> NewSummary([FromQuery(Name = "name")] string name, [FromQuery(Name="addhost")] string addHost)
        {
            // The summary must exist first, because its UniqueID is needed to attach the optional
            // host.
            var summary = await _webDataService.NewSummary(name);
            // A null or empty addhost skips the host step and returns the new summary alone. If
            // adding the host throws, the summary has already been created and the exception
            // propagates.
            if (!string.IsNullOrEmpty(addHost))
                await _webDataService.AddHostToSummary(addHost, SummaryIdNormalizer.Normalize(summary.UniqueID).GetSummaryID());
            return summary;
        }

        [Route("getsummaries")]
        [HttpGet]
        public async Task<IEnumerable<SummaryDTO>> GetSummaries()
        {
            return await _webDataService.GetSummaries();
        }

        [Authorize("TargetManagement")]
        [Route("newtarget")]
        [HttpGet]
        public async Task<string> NewTarget([FromQuery(Name = "target")] string target, [FromQuery(Name = "configID")] string configID, [FromQuery(Name = "traceInterval")] int? traceInterval, [FromQuery(Name = "agentID")] long? agentID)
        {
            return await _webDataService.CreateNewTrace(target, configID, traceInterval, agentID);
        }

        [Authorize("TargetManagement")]
        [Route("addhost")]
        [HttpGet]
        public async Task<bool> AddHostToSummary([FromQuery(Name = "host")] string hostQuery, [FromQuery(Name = "ID")] string summaryId)
        {
            // The raw ID is run through SummaryIdNormalizer before the service sees it, the same
            // way NewSummary does it.
            await _webDataService.AddHostToSummary(hostQuery, SummaryIdNormalizer.Normalize(summaryId).GetSummaryID());
            // True is returned only after the awaited call completes. A failing call surfaces as
            // an error response, not as false. The other bool actions follow the same pattern.
            return true;
        }

        [Authorize("TargetManagement")]
        [Route("removefromsummary")]
        [HttpGet]
        public async Task<bool> RemoveFromSummary([FromQuery(Name = "host")] string hostQuery, [FromQuery(Name = "ID")] string summaryId)
        {
            // Here the ID goes to the service as received, without SummaryIdNormalizer.
            await _webDataService.RemoveHostFromSummary(hostQuery, summaryId);
            return true;
        }

        [Authorize("SummaryManagement")]
        [Route("renamesummary")]
        [HttpGet]
        public async Task<bool> RenameSummary([FromQuery(Name = "name")] string newName, [FromQuery(Name = "ID")] string summaryId)
        {
            await _webDataService.RenameSummary(summaryId, newName);
            return true;
        }

        [Authorize("SummaryManagement")]
        [Route("closesummary")]
        [HttpGet]
        public async Task<bool> CloseSummary([FromQuery(Name = "ID")] string id)
        {
            await _webDataService.CloseSummary(id);
            return true;
        }

        [Authorize("SummaryManagement")]
        [Route("createsummary")]
        [HttpGet]
        public async Task<bool> CreateSummary()
        {
            // Takes no input and always uses the fixed name "Default".
            await _webDataService.CreateSummary("Default");
            return true;
        }

        [Authorize("TargetManagement")]
        [Route("stoptrace")]
        [HttpGet]
        public async Task<bool> StopTrace([FromQuery(Name = "ID")] string webId)
        {
            // The stoptrace route pauses the collector. The resumetrace route below resumes it
            // with the same ID.
            await _webDataService.PauseCollector(webId);

            return true;
        }

        [Authorize("TargetManagement")]
        [Route("resumetrace")]
        [HttpGet]
        public async  Task<bool> ResumeTrace([FromQuery(Name = "ID")] string webId)
        {
            await _webDataService.ResumeCollector(webId);

            return true;
        }

        [Authorize("TargetManagement")]
        [Route("resettrace")]
        [HttpGet]
        public async Task<string> ResetTrace([FromQuery(Name = "ID")] string SessionID)
        {
            // The query key "ID" binds to SessionID, and the service's string result is returned
            // as the response.
            return await _webDataService.ResetAndRestart(SessionID);
        }

        [Authorize("TargetManagement")]
        [Route("close")]
        [HttpGet]
        public async Task<bool> Close([FromQuery(Name = "ID")] string webId)
        {
            await _webDataService.CloseSession(webId);
            return true;
        }

        [Authorize("TargetManagement")]
        [Route("finalHop")]
        [HttpGet]
        public bool TraceFinalHopOnly([FromQuery(Name = "Ids")] string[] ids)
        {
            // Not awaited. The ids come from repeated Ids query keys, for example ?Ids=a&Ids=b
            // yields two elements.
            _webDataService.TraceFinalHopOnly(ids);
            return true;
        }

        [Authorize("TargetManagement")]
        [Route("updateConfigurationId")]
        [HttpGet]
        public async Task<bool> UpdateConfigurationId(string webId, string configId)
        {
            await _webDataService.UpdateConfigForCollector(webId, configId);
            return true;
        }

        [Authorize("TargetManagement")]
        [Route("updateTraceInterval")]
        [HttpGet]
        public async Task<bool> UpdateTraceInterval(string webId, long traceIntervalInMS)
        {
            // Milliseconds become a TimeSpan, so 60000 gives one minute. Values beyond TimeSpan's
            // range throw.
            await _webDataService.UpdateTraceIntervalForCollector(webId, TimeSpan.FromMilliseconds(traceIntervalInMS));
            return true;
        }

        [Route("getAgentsListWithDetails")]
        [HttpGet]
        public async Task<SentinelDTO[]> GetAgentsListWithDetails()
        {
            return await _webDataService.GetAgentsListWithDetails();
        }

        [Route("createAgent")]
        [HttpGet]
        public async Task<bool> CreateAgent(string name)
        {
            // Like forceReconnect and updateSentinelName, this needs only an authenticated caller,
            // with no named policy.
            await _webDataService.CreateAgent(name);
            return true;
        }

        [Authorize("TargetManagement")]
        [Route("deleteAgent")]
        [HttpGet]
        public async Task<bool> DeleteAgent(string sentinelId, bool shouldUninstall)
        {
            // Both the agent ID and the uninstall flag come from the query and are passed on
            // unchanged.
            await _webDataService.DeleteAgent(sentinelId, shouldUninstall);
            return true;
        }

        [Route("forceReconnect")]
        [HttpGet]
        public async Task<bool> ForceReconnect(string sentinelId)
        {
            await _webDataService.ForceReconnect(sentinelId);
            return true;
        }

        [Route("download-link/{agentId}")]
        [HttpGet]
        public async Task<string> AgentDownloadLink([FromRoute] string agentId)
        {
            // agentId is taken from the URL path segment rather than the query.
            return await _webDataService.AgentDownloadLink(agentId);
        }

        [Route("updateSentinelName")]
        [HttpGet]
        public async Task<bool> UpdateSentinelName(string agentId, string newName)
        {
            await _webDataService.UpdateSentinelName(agentId, newName);
            return true;
        }

        [Route("sendsupportticket")]
        [HttpPost]
        public bool SendSupportTicket(string name, string email, string problemStatement, [FromBody] string webClientLog)
        {
            // The name, email and problem statement come from the query, while the client log is
            // read from the request body as a single string. True is returned once the call
            // returns.
            _webDataService.SendSupportTicket(name, email, problemStatement, webClientLog);
            return true;
        }

        [Route("cloudconnect-agent-get-support")]
        [HttpPost]
        public bool RequestCloudConnectSupport(long id, string name, string email, string problemStatement, [FromBody] string webClientLog)
        {
            // Same binding as sendsupportticket, plus a numeric id from the query.
            _webDataService.RequestSentinelSupportTicket(id, name, email, problemStatement, webClientLog);
            return true;
        }

        [Route("cloudconnect-entitlement")]
        [HttpGet]
        public async Task<CloudConnectEntitlementAndUsage> CloudConnectEntitlement()
        {
            return await _webDataService.GetCloudConnectEntitlement();
        }


        [Route("createcomment")]
        [HttpPut]
        [Authorize("TargetManagement")]
        public async Task<CommentDTO> CreateComment(CommentDTO newComment)
        {
            // The comment is bound from the body, because ApiController infers the body for
            // complex types. The DTO returned by the service is sent back.
            return await _webDataService.CreateComment(newComment);
        }

        [Route("deletecomment")]
        [HttpDelete]
        [Authorize("TargetManagement")]
        public async Task<bool> DeleteComment(string sessionWebId, string commentId)
        {
            // The comment ID arrives as a string, so "42" becomes 42. Non-numeric text throws
            // FormatException, and null converts to 0.
            await _webDataService.DeleteComment(sessionWebId, Convert.ToInt64(commentId));
            return true;
        }

        [Route("updatecomment")]
        [HttpPatch]
        [Authorize("TargetManagement")]
        public async Task<bool> UpdateComment(CommentDTO updatedComment)
        { 
            await _webDataService.UpdateComment(updatedComment);
            return true;
        }

        [Route("getcomments")]
        [HttpGet]
        public async Task<IEnumerable<CommentDTO>> GetComments(string sessionWebId, DateTime startDate, DateTime endDate)
        {
            // The session ID and the start and end dates are bound from the query and handed to
            // the service unchanged.
            return await _webDataService.GetCommentsForSession(sessionWebId, startDate, endDate);
        }
    }
}
