/*
 * Adapts a ping-server service into the IWebDataService contract that the web API uses. Most
 * public members forward to SelfHostedPingServerService or to other members of this partial class,
 * sometimes reshaping results into DTOs. Summary-level operations first load a collector and then
 * ask the UserManager for the current user's permission on that collector's summaries, and the
 * answer decides whether they reset, add or refuse. Summary IDs handed to the web client are built
 * from a string-table prefix and an IdCodec-encoded session ID, and are decoded again when a
 * summary is looked up.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SharedWebAPI;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Settings;
using Microsoft.AspNetCore.Identity;
using MagHubShared;
using ScreenService;
using SelfHostedWebAPI.Identity;
using Seldevel.Controller;
using Seldevel.Licensing;
using StringStore;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : IWebDataService
    {
        readonly SelfHostedPingServerService _selfHostedPingServerService;
        readonly SelfHostedEventBroadcastingService _eventBroadcastingService;
        readonly IHttpContextAccessor _httpContextAccessor;
        readonly ServiceResolver _resolver;
        readonly ILogger _logger;
        readonly UserManager<ApplicationUser> _userManager;
        readonly WebInterfaceContext _context;
        readonly CurrentUserService _currentUserService;
        readonly SelfHostedLiveShareAuthenticationHandler _liveShareAuthHandler;
        readonly SelfHostedAuthService _selfHostedAuthService;
        bool localPingEngineEnabled = false;

        /// <summary>
        /// Some dependencies are injected directly, while the context, current-user service,
        /// live-share handler and auth service are resolved from the provider with GetService, so
        /// any of them is null when it is not registered.
        /// </summary>
        public SelfHostedDataService(SelfHostedPingServerService selfHostedPingServerService,
            SelfHostedEventBroadcastingService eventBroadcastingService,
            IServiceProvider serviceProvider,
            IHttpContextAccessor httpContextAccessor,
            ServiceResolver resolver, 
            ILogger<SelfHostedDataService> logger,
            UserManager<ApplicationUser> userManager
            )
        {
            _selfHostedPingServerService = selfHostedPingServerService;
            _eventBroadcastingService = eventBroadcastingService;
            _httpContextAccessor = httpContextAccessor;
            _resolver = resolver;
            _logger = logger;
            _userManager = userManager;
            _context = serviceProvider.GetService<WebInterfaceContext>();
            _currentUserService = serviceProvider.GetService<CurrentUserService>();
            _liveShareAuthHandler = serviceProvider.GetService<SelfHostedLiveShareAuthenticationHandler>();
            _selfHostedAuthService = serviceProvider.GetService<SelfHostedAuthService>();
        }

        public async Task<DataPointBucketResult> DataPointBuckets(string targetId, DateTime startTime, DateTime endTime, double periodSeconds, bool includeJitter)
        {
            return await GetPing(targetId, startTime, endTime, periodSeconds, includeJitter);
        }

        /// <summary>
        /// Looks up the raw configuration and the matching client configuration by ID, then returns
        /// its scale and latency thresholds. If configId matches no raw configuration, rawConfig is
        /// null and the first member access on it throws a NullReferenceException.
        /// </summary>
        public SharedWebAPI.Models.DisplaySettingsDTO GetDisplaySettings(string configId)
        {
            var rawConfig = _selfHostedPingServerService.GetConfigurations().FirstOrDefault(c => c.ID == configId);
            var clientConfigs = _selfHostedPingServerService.GetClientSettings();
            var newTempClientConfig = clientConfigs.Configurations.FirstOrDefault(c => c.ID == configId);
            // With no client configuration for this ID yet, a new one is built from the raw
            // configuration's shared part and added to the collection returned by
            // GetClientSettings. Otherwise the existing entry's shared and base settings are
            // overwritten, so the returned thresholds always reflect the current raw
            // configuration.
            if (newTempClientConfig == null)
            {
                newTempClientConfig = new Seldevel.Settings.ClientConfiguration((Seldevel.Settings.SharedConfiguration)rawConfig.Shared)
                {
                    ID = rawConfig.ID,
                };
                clientConfigs.Configurations.Add(newTempClientConfig);
            }
            else
            {
                newTempClientConfig.Shared = rawConfig.Shared;
                newTempClientConfig.DisplaySettings.BaseConfiguration = (Seldevel.Settings.BaseConfiguration)rawConfig;
            }
            newTempClientConfig.Name = rawConfig.Name;
            return new SharedWebAPI.Models.DisplaySettingsDTO()
            {
                Scale = newTempClientConfig.DisplaySettings.ScaleSampleTimesMS,
                Warn = newTempClientConfig.DisplaySettings.LatencyLevelWarn,
                Bad = newTempClientConfig.DisplaySettings.LatencyLevelCritical
            };
        }

        public bool GetIsMagneto()
        {
            return _selfHostedPingServerService.IsMagnetoEnabled();
        }

        public async Task<TraceGraphRowsDTO> BuildTraceGraphRowsDTO(IRowUpdateRequest[] requests, string[] columnNames, ListType listType, string uniqueID)
        {
            return await GetTraceGraphRowsDTO(columnNames, listType, uniqueID, requests);
        }

        public ColumnDefDTO[] GetColumnDefs(string uniqueID)
        {
            // The prefix test ignores letter case, so an ID starting with the string-table prefix
            // in any casing gets summary column definitions, and every other ID gets target column
            // definitions.
            var colDefs = uniqueID.StartsWith(StringTable.GetString27(), StringComparison.OrdinalIgnoreCase) ?
                _selfHostedPingServerService.GetSummaryColDefs(uniqueID) :
                _selfHostedPingServerService.GetTargetColDefs(uniqueID);
            return colDefs.Select(ColumnDefDTO.FromColumnDef).ToArray();
        }

        public async Task TraceFinalHopOnly(string[] ids)
        {
            await PauseTrace(ids);
        }

		public async Task ReresolveHost(string ID)
		{
			await ResolveHost(ID);
		}

		public async Task UpdateHostValue(string ID, string key, string value)
		{
			await EditColumnData(ID, key, value);
		}

        /// <summary>
        /// Reads the summary IDs of the collector as one batched string and asks the UserManager
        /// what the current user may do with them. The same batched string is passed for both ID
        /// arguments.
        /// </summary>
        private async Task<UserPermissionType> UserPermission(ICollector collector)
        {
            var user = _currentUserService.CurrentUser;
            var idsOfSummariesOfTheTrace = collector.DBSummaryIDs.ToStringBatched();

            return await _userManager.GetUserPermission(user, idsOfSummariesOfTheTrace, idsOfSummariesOfTheTrace);
        }

        /// <summary>
        /// Select is lazy, so each session ID is validated and its collector fetched only while the
        /// reset loop enumerates it. With any permission other than Confirm, the session IDs are
        /// never checked.
        /// </summary>
        public async Task ResetAndRestartForSummary(string[] sessionIds, string summaryId)
        {
            var sessions = sessionIds.Select(id => 
            {
                var parts = ID.CheckForValidID(id);
                return GetCollector(parts.ID);
            });

            var summaryParts = ID.CheckForValidID(summaryId);
            var summaryCollector = await GetCollector(summaryParts.ID);
            // The permission comes from the summary's collector, not from the sessions, so one
            // check covers every session in the request.
            var permissions = await UserPermission(summaryCollector);
            bool shouldPerformReset = permissions == UserPermissionType.Confirm;

            if (shouldPerformReset)
            {
                // Sessions are awaited one at a time, so each reset finishes before the next
                // collector is fetched.
                foreach (var sessionTask in sessions)
                {
                    var session = await sessionTask;
                    await ResetAndRestart(session.WebSessionUniqueID);
                }
            }
            else if (permissions == UserPermissionType.View)
            {
                // View-only users get an UnauthorizedAccessException. With any permission other
                // than Confirm, View or Add, the method returns without doing anything.
                throw new UnauthorizedAccessException();
            }
            else if (permissions == UserPermissionType.Add)
            {
                // With Add permission, the sessions are added as targets of the summary instead of
                // being reset. The session IDs are joined with single spaces, so ["a","b"] becomes
                // "a b".
                await _selfHostedPingServerService.AddTarget(ID.For(summaryCollector.WebSummaryUniqueID), string.Join(" ", sessionIds));
            }
        }


        public async Task AddToSummary(string summaryId, string sessionId)
        {
            var sessionIdParts = ID.CheckForValidID(sessionId);

            var collector = await GetCollector(sessionIdParts.ID);

            var permissions = await UserPermission(collector);
            // Only Add and Confirm allow the add. Any other permission returns silently without an
            // exception.
            bool shouldPerformAdd = permissions == UserPermissionType.Add || permissions == UserPermissionType.Confirm;

            if (shouldPerformAdd && permissions != UserPermissionType.None)
            {
                await _selfHostedPingServerService.AddTarget(summaryId, sessionId);
            }
        }

        /// <summary>
        /// The summary is persisted before its session ID is added to the user's summary claim. The
        /// returned web ID is the string-table prefix followed by the encoded session ID, and
        /// GetPingServerSummary decodes that form again.
        /// </summary>
        public async Task<string> CreateSummary(string description = "")
        {
            var user = _currentUserService.CurrentUser;
            var summary = BuildSummary(description);
            _selfHostedPingServerService.PersistSummary(summary);
            await _userManager.AddIDToUsersSummaryClaim(user, summary.SessionId);

            return StringTable.GetString27() + IdCodec.Encode(summary.SessionId);
        }

        private ISummary BuildSummary(string description)
        {
            return _selfHostedPingServerService.CreateNewSummary(description);
        }

        private ISummary GetPingServerSummary(string webSummaryId)
        {
            // Drops the first four characters of the web ID and decodes the rest back into the
            // ping server's unique ID. An ID shorter than four characters makes Remove throw.
            var pingServerUniqueId = IdCodec.Decode(webSummaryId.Remove(0, 4));
            return _selfHostedPingServerService.FindSummaryByUniqueID(pingServerUniqueId);
        }

        public async Task<SentinelDTO[]> GetAgentsListWithDetails()
        {
            // Passes false to GetSentinels and wraps each returned sentinel in a SentinelDTO.
            var webClients = await _selfHostedPingServerService.GetSentinels(false);
            return webClients.Select(cc => new SentinelDTO(cc))
                .ToArray();
        }

        public Task<ClientSentinelInfo> CreateAgent(string name)
        {
            // The name arrives URL-escaped, so "My%20Agent" becomes "My Agent" before the sentinel
            // is created.
            var unescaped = Uri.UnescapeDataString(name);
            return _selfHostedPingServerService.CreateSentinel(unescaped);
        }

		public Task DeleteAgent(string sentinelId, bool shouldUninstall)
		{
			return _selfHostedPingServerService.DeleteSentinel(sentinelId, shouldUninstall);
		}

        public async Task<string> AgentDownloadLink(string agentId)
        {
            return await GetAgentDownloadLink(agentId);
        }

        public bool GetDisplayCloudConnectPage()
        {
            return _selfHostedPingServerService.GetDisplayCloudConnectPage();
        }

        public async Task UpdateSentinelName(string sentinelUniqueID, string newName)
        {
            await RenameSentinel(sentinelUniqueID, newName);
        }

        public void SendSupportTicket(string name, string email, string problemStatement, string webClientLog)
        {
            _selfHostedPingServerService.SendSupportTicket(name, email, problemStatement, webClientLog);
        }

        public async Task<CloudConnectEntitlementAndUsage> GetCloudConnectEntitlement()
        {
            return await GetEntitlementUsage();
        }

        /// <summary>
        /// Sends the general support ticket first, then notifies the sentinel identified by
        /// sentinelID.
        /// </summary>
        public void RequestSentinelSupportTicket(long sentinelID, string name, string email, string problem, string log)
        {
            SendSupportTicket(name, email, problem, log);

            _selfHostedPingServerService.SendSentinelSupportTicketMessage(sentinelID);
        }

        public Task<long> GetSampleCountForSession(string sessionID, int pingServerId)
        {
            return _selfHostedPingServerService.GetSampleCountForSession(sessionID);
        }

        public string GetDefaultConfigID()
        {
            return _selfHostedPingServerService.GetDefaultConfigID();
        }

        public Task<ICollector> GetCollectorBySessionId(string sessionId)
        {
            return _selfHostedPingServerService.GetCollectorBySessionID(sessionId);
        }

        public async Task<SummaryDTO> GetSummary(string summaryId)
        {
            return await FindSummary(summaryId);
        }

        /// <summary>
        /// Copies the screen HTML and serialized traits from the service response into a ScreenDTO.
        /// </summary>
        public ScreenDTO LoadSettingsPage(string screenName, string empty)
        {
            var response = _selfHostedPingServerService.LoadSettingsPage(screenName, empty);
            return new ScreenDTO()
            {
                html = response.HTML,
                serializedTraits = response.SerializedTraits
            };
        }

        /// <summary>
        /// Projects each configuration into a SettingsDTO that holds only its ID and name, keeping
        /// the service's order.
        /// </summary>
        public List<SettingsDTO> GetConfigurations()
        {
            var configs = _selfHostedPingServerService.GetConfigurations();
            List<SettingsDTO> ret = new List<SettingsDTO>();
            for (int i = 0; i < configs.Count(); i++)
            {
                ret.Add(new SettingsDTO()
                {
                    id = configs[i].ID,
                    name = configs[i].Name,
                });
            }
            return ret;
        }

        public async Task<ScreenService.IScreenResponse> GetPage(string screenName, string requestParams, string workingState, string editableSettings)
        {
            // Calls GetScreen through the IWebDataService interface, passing the four arguments
            // through unchanged.
            return await ((IWebDataService)this).GetScreen(screenName, requestParams, workingState, editableSettings);
        }


        public async Task<SummaryDTO> NewSummary(string name)
        {
            // Creates the summary through the interface member GetSummaryByName, using the given
            // name.
            return await ((IWebDataService)this).GetSummaryByName(name);
        }

        public async Task CloseSummary(string webSummaryId)
        {
            await DeleteSummary(webSummaryId);
        }

        public async Task CloseSession(string webId)
        {
            await DeletePingServerCollector(webId);
        }

        public async Task UpdateConfigForCollector(string webId, string configId)
        {
            await SetCollectorConfiguration(webId, configId);
        }

        public async Task UpdateTraceIntervalForCollector(string webId, TimeSpan newTraceInterval)
        {
            await SetCollectorTraceInterval(webId, newTraceInterval);
        }

        public string[] GetTraceHistory()
        {
            return _selfHostedPingServerService.GetTraceHistory();
        }

        /// <summary>
        /// Only stores a flag in a field that starts out false. Within this class nothing else
        /// reads it.
        /// </summary>
        public bool UseLocalPingEngine
        {
            get => localPingEngineEnabled;
            set => localPingEngineEnabled = value;
        }

        public ILicense GetLicense()
        {
            return _selfHostedPingServerService.GetLicense();
        }

        public Task<string> GetSharePageForCollector(string sessionId)
        {
            return _selfHostedPingServerService.GetSharePageForCollector(sessionId);
        }

        public List<IPacketGenInfo> GetPacketConfigs()
        {
            return _selfHostedPingServerService.GetPacketConfigs();
        }

        public List<INetworkInterfaceData> GetNetworkInterfaces()
        {
            return _selfHostedPingServerService.GetNetworkInterfaces();
        }

        public async Task ResumeCollector(string webId)
        {
            await StartCollector(webId);
        }


        public Task<int> AddFeedback(FeedbackDTO newFeedback)
        {
            throw new NotImplementedException(StringTable.GetString28());
        }


        /// <summary>
        /// Forwards the session, time range and sample cap to GetTracePP2 and returns its bytes.
        /// </summary>
        public async Task<byte[]> GetPP2Data(string sessionID, DateTime beginRange, DateTime endRange, int MaxSampleCount)
        {
            return await GetTracePP2(sessionID, beginRange, endRange, MaxSampleCount);
        }

        /// <summary>
        /// Builds a new collector under the given summary from the file bytes and returns the
        /// string that CreatePingServerCollector yields.
        /// </summary>
        public async Task<string> ImportPP2File(string summaryId, byte[] fileBytes)
        {
            return await CreatePingServerCollector(summaryId, fileBytes);
        }
    }
}
