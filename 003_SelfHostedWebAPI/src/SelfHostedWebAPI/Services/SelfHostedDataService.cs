using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SharedLib;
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
using Utils;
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
        readonly c.ServiceResolver _resolver;
        readonly ILogger _logger;
        readonly UserManager<ApplicationUser> _userManager;
        readonly WebInterfaceContext _context;
        readonly CurrentUserService _currentUserService;
        readonly SelfHostedLiveShareAuthenticationHandler _liveShareAuthHandler;
        bool localPingEngineEnabled = false;

        public SelfHostedDataService(SelfHostedPingServerService selfHostedPingServerService,
            SelfHostedEventBroadcastingService eventBroadcastingService,
            IServiceProvider serviceProvider,
            IHttpContextAccessor httpContextAccessor,
            c.ServiceResolver resolver, 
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
        }

        public async Task<DataPointBucketResult> DataPointBuckets(string targetId, DateTime startTime, DateTime endTime, double periodSeconds, bool includeJitter)
        {
            var id = IDChecker.CheckForValidID(targetId, _selfHostedPingServerService.GetAllSummaries());
            if (id.ID == null)
                return null;
            using (var dataAccessor = _selfHostedPingServerService.GetNewDataAccessor())
            {
                await dataAccessor.AttemptConnect();
                if (dataAccessor.IsConnected == false)
                    return null;
                var periodTimeSpan = new TimeSpan((long)(periodSeconds * TimeSpan.TicksPerSecond));
                if (periodTimeSpan.TotalMilliseconds == 0)
                    periodTimeSpan = TimeSpan.FromMilliseconds(1);
                var result = await dataAccessor.DataPointBuckets(id.ID, startTime, endTime, periodTimeSpan, includeJitter);
                if (result.JitterSeries == null)
                    result.JitterSeries = SharedLib.Lists.Empty<IDataPointBucket>();
                var ret = new SharedWebAPI.Models.DataPointBucketResult()
                {
                    JitterSeries = result.JitterSeries.Select(ss => new DataPointBucketDTO(ss, result.StartOfSeriesTime, periodTimeSpan)).ToArray(),
                    PacketLossSeries = result.PacketLossSeries.Select(ss => new DataPointBucketDTO(ss, result.StartOfSeriesTime, periodTimeSpan)).ToArray(),
                };
                return ret;
            }
        }

        public SharedWebAPI.Models.DisplaySettingsDTO GetDisplaySettings(string configId)
        {
            var rawConfig = _selfHostedPingServerService.GetConfigurations().FirstOrDefault(c => c.ID == configId);
            var clientConfigs = _selfHostedPingServerService.GetClientSettings();
            var newTempClientConfig = clientConfigs.Configurations.FirstOrDefault(c => c.ID == configId);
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
            if (uniqueID.StartsWith(StringTable.GetString27(), StringComparison.OrdinalIgnoreCase))
            {
                return new TraceGraphRowsDTO(new IRowValueResponse[] { }, listType == ListType.HopPreview, uniqueID);
            }
            if (listType == ListType.HopPreview)
            {
                return await _selfHostedPingServerService.BuildTraceGraphRowsDTOForHopPreview(requests, columnNames, uniqueID);
            }

            return await _selfHostedPingServerService.BuildTraceGraphRowsDTO(requests, columnNames, uniqueID);
        }

        public ColumnDefDTO[] GetColumnDefs(string uniqueID)
        {
            var colDefs = uniqueID.StartsWith(StringTable.GetString27(), StringComparison.OrdinalIgnoreCase) ?
                _selfHostedPingServerService.GetSummaryColDefs(uniqueID) :
                _selfHostedPingServerService.GetTargetColDefs(uniqueID);
            return colDefs.Select(ColumnDefDTO.FromColumnDef).ToArray();
        }

        public async Task TraceFinalHopOnly(string[] ids)
        {
            await _selfHostedPingServerService.TraceFinalHopOnly(ids);
        }

		public async Task ReresolveHost(string ID)
		{
			await _selfHostedPingServerService.ReresolveHost(ID);
		}

		public async Task UpdateHostValue(string ID, string key, string value)
		{
			await _selfHostedPingServerService.UpdateHostValue(ID, key, value);
		}

        private async Task<ICollector> CreateCollector(string targetName, string configId, double? traceInterval, long? agentId, byte? persistenceMode = null)
        {
            var ipAddress = await ver_provider.ver_interface.VerifyAndStripTargetIfAddress(targetName, c.cS.ICMP);
            var collector = await _selfHostedPingServerService.CreateCollector(targetName, ipAddress, configId, traceInterval, agentId, persistenceMode);
            return collector;
        }

        private async Task<ICollector> CreateCollector(string targetName, IPAddress targetIP, c.TargetInfo targetInfo, string configId, TimeSpan traceIntervalTimeSpan, long? agentId =null)
        {
            var collector = await _selfHostedPingServerService.CreateCollector(targetName, targetInfo, configId, traceIntervalTimeSpan, agentId);
            return collector;
        }

        public async Task<string> CreateNewTrace(string targetName, string configId, double? traceInterval, long? agentId, byte? persistenceMode = null)
        {
            var collector = await CreateCollector(targetName, configId, traceInterval, agentId, persistenceMode);

            // Create summary if none exists
            var summaries = _selfHostedPingServerService.GetSummaries();
            using (var dataAccessor = _selfHostedPingServerService.GetNewDataAccessor())
            {
                await dataAccessor.AttemptConnect();
                if (dataAccessor.IsConnected == false)
                {
                    throw new ApplicationException("Unable to establish connection with database");
                }

                if (summaries.Length == 0)
                {
                    _selfHostedPingServerService.CreateNewSummary("Default");
                }
                
                var traceIntervalTimeSpan = TimeSpan.FromSeconds(collector.TraceIntervalInSeconds);
                var tgt = await dataAccessor.TargetForCollector(collector);
                _selfHostedPingServerService.AddTargetToSummary(tgt, collector.SummaryUniqueID, traceIntervalTimeSpan);

                var remoteAgentInfo = await _selfHostedPingServerService.RemoteAgentInfoForBlacklistChecking(agentId);

                if (remoteAgentInfo != null)
                {
                    await _selfHostedPingServerService.UpdateIsBlacklistedForTrace(targetName, remoteAgentInfo);
                }

                return ID.For(collector.WebSummaryUniqueID).For(collector.WebSessionUniqueID);
            }
        }

        public async Task<string> ResetAndRestart(string sessionId)
        {
            bool isShareSession = sessionId != null && (sessionId.StartsWith(S.p.P().n(), StringComparison.OrdinalIgnoreCase) || sessionId.StartsWith(S.p.P().d(), StringComparison.OrdinalIgnoreCase));

            if (sessionId != null && isShareSession == false)
            {
                var collector = await _selfHostedPingServerService.GetCollectorBySessionID(sessionId);
                if (collector.IsLive)
                {
                    throw new InvalidOperationException("Can't reset a trace that is currently running");
                }

                if (collector.PacketGenConfig == null)
                {
                    throw new InvalidOperationException("Can't reset trace because PacketGenConfig is null");
                }
            }

            var parts = ID.CheckForValidID(sessionId);

            var newCollector = await ResetAndRestart(parts);

            if (parts.ID != null)
            {
                if (sessionId.Contains(S.p.P().d()))
                { 
                    parts.ID = parts.ID.Replace(S.p.P().d(), S.p.P().n());
                }
                else if (sessionId.Contains(S.p.P().n()) == false)
                {
                    parts.ID = S.p.P().n() + parts.ID;
                }
            }

            var restartID = ID.For(newCollector.WebSummaryUniqueID).For(newCollector.WebSessionUniqueID);

           if (isShareSession == false)
            {
                _eventBroadcastingService.BroadcastReset(sessionId, restartID, newCollector.TargetName, null, null, await _liveShareAuthHandler.DisabledUntil());
            }

            return restartID;
        }

        private async Task<UserPermissionType> UserPermission(ICollector collector)
        {
            var user = _currentUserService.CurrentUser;
            var idsOfSummariesUserCanView = user.IDsOfSummaries.ToStringBatched();

            return await _userManager.SweBA(user, idsOfSummariesUserCanView, idsOfSummariesUserCanView);
        }

        private async Task<ICollector> ResetAndRestart(string[] idParts)
        {
            var summaryId = idParts.Length > 1 ? idParts[0] : null;
            var sessionId = idParts.Length > 1 ? idParts[1] : idParts[0];

            if (sessionId?.StartsWith(S.p.P().n(), StringComparison.OrdinalIgnoreCase) == true ||
                sessionId?.StartsWith(S.p.P().d(), StringComparison.OrdinalIgnoreCase) == true)
            {
                var tuple = sessionId.Split(new char[] { '_' }, 2);

                sessionId = tuple[1];

				var newCollectorFromSharePage = await _selfHostedPingServerService.ResumeTrace(sessionId);

                var summaryFromSharePage = newCollectorFromSharePage.DBSummaryIDs
                    .Select(i => _selfHostedPingServerService.GetAllSummaries().Where(j => j.ID == i).FirstOrDefault()).ToArray();

                var shouldRun = await _liveShareAuthHandler.ShouldRun(summaryFromSharePage, null);

                if (shouldRun)
                {
                    await _selfHostedPingServerService.InternalResumeTrace(newCollectorFromSharePage);
                }

                ResetAndRestartForSummary(new string[] { sessionId }, newCollectorFromSharePage.WebSummaryUniqueID);

                return newCollectorFromSharePage;
            }

            var collector = _selfHostedPingServerService.AllCollectors.FirstOrDefault(c => c.UniqueSessionIDMatchQuery(sessionId));

            byte? persistenceMode = null;
            if (collector.PacketGenConfig != null && collector.PacketGenConfig.ShouldPerformPersist == false)
            {
                persistenceMode = collector.PacketGenConfig.PersistenceBitwiseEncoding;
            }

            var newCollector = await CreateCollector(collector.OriginalTargetEntered, null, collector.TraceIntervalOverrideInSeconds, null, persistenceMode);

            ResetAndRestartForSummary(new string[] { sessionId }, newCollector.WebSummaryUniqueID);

            if (summaryId != null)
            {
                await AddToSummary(summaryId, newCollector.WebSessionUniqueID);
            }

            return newCollector;
        }

        public async Task ResetAndRestartForSummary(string[] sessionIds, string summaryId)
        {
            var sessions = sessionIds.Select(id => 
            {
                var parts = ID.CheckForValidID(id);
                return GetCollector(parts.ID);
            });

            var summaryParts = ID.CheckForValidID(summaryId);
            var summaryCollector = await GetCollector(summaryParts.ID);
            var permissions = await UserPermission(summaryCollector);
            bool shouldPerformReset = permissions == UserPermissionType.Confirm;

            if (shouldPerformReset)
            {
                foreach (var sessionTask in sessions)
                {
                    var session = await sessionTask;
                    await ResetAndRestart(session.WebSessionUniqueID);
                }
            }
            else if (permissions == UserPermissionType.View)
            {
                throw new UnauthorizedAccessException();
            }
            else if (permissions == UserPermissionType.Add)
            {
                await _selfHostedPingServerService.AddTarget(ID.For(summaryCollector.WebSummaryUniqueID), string.Join(" ", sessionIds));
            }
        }


        public async Task AddToSummary(string summaryId, string sessionId)
        {
            var sessionIdParts = ID.CheckForValidID(sessionId);

            var collector = await GetCollector(sessionIdParts.ID);

            var permissions = await UserPermission(collector);
            bool shouldPerformAdd = permissions == UserPermissionType.Add || permissions == UserPermissionType.Confirm;

            if (shouldPerformAdd && permissions != UserPermissionType.None)
            {
                await _selfHostedPingServerService.AddTarget(summaryId, sessionId);
            }
        }

        public async Task<string> CreateSummary(string description = "")
        {
            var user = _currentUserService.CurrentUser;
            var summary = BuildSummary(description);
            _selfHostedPingServerService.PersistSummary(summary);
            await _userManager.AddIDToUsersSummaryClaim(user, summary.ID);

            return StringTable.GetString27() + A.IdCodec.B(summary.UniqueID);
        }

        private ISummary BuildSummary(string description)
        {
            return _selfHostedPingServerService.CreateNewSummary(description);
        }

        private ISummary GetPingServerSummary(string webSummaryId)
        {
            var pingServerUniqueId = A.IdCodec.A(webSummaryId.Remove(0, 4));
            return _selfHostedPingServerService.FindSummaryByUniqueID(pingServerUniqueId);
        }

        private async Task<ICollector> GetCollector(string sessionID)
        {
            var uniqueID = ID.CheckForValidID(sessionID);

            if (uniqueID.ID.StartsWith(S.p.W().d(), StringComparison.OrdinalIgnoreCase))
            {
                // If no summaryid prefix, find live session directly
                return await GetCollectorBySessionId(uniqueID.ID);
            }
            else
            {
                // If summaryid prefix, find the first live session in that summary
                var summary = GetPingServerSummary(uniqueID.ID);
                return summary.CollectorsValid.First().Collector;
            }
        }

        public async Task<SentinelDTO[]> GetAgentsListWithDetails()
        {
            var webClients = await _selfHostedPingServerService.GetSentinels(false);
            return webClients.Select(cc => new SentinelDTO(cc))
                .ToArray();
        }

        public Task<ClientSentinelInfo> CreateAgent(string name)
        {
            var unescaped = Uri.UnescapeDataString(name);
            return _selfHostedPingServerService.CreateSentinel(unescaped);
        }

		public Task DeleteAgent(string sentinelId, bool shouldUninstall)
		{
			return _selfHostedPingServerService.DeleteSentinel(sentinelId, shouldUninstall);
		}

        public async Task ForceReconnect(string sentinelId)
        {
            var newSentinelConnection = await _selfHostedPingServerService.ForceSentinelReconnect(sentinelId);

            _ = Task.Run(() => newSentinelConnection.ConnectAndPerformInitialAuthentication(true));
        }

        public async Task<string> AgentDownloadLink(string agentId)
        {
            return await _selfHostedPingServerService.GetClientDownloadLink();
        }

        public bool GetDisplayCloudConnectPage()
        {
            return _selfHostedPingServerService.GetDisplayCloudConnectPage();
        }

        public async Task UpdateSentinelName(string sentinelUniqueID, string newName)
        {
            await _selfHostedPingServerService.UpdateSentinelName(sentinelUniqueID, newName);
        }

        public void SendSupportTicket(string name, string email, string problemStatement, string webClientLog)
        {
            _selfHostedPingServerService.SendSupportTicket(name, email, problemStatement, webClientLog);
        }

        public async Task<CloudConnectEntitlementAndUsage> GetCloudConnectEntitlement()
        {
            var entitlement = await _selfHostedPingServerService.GetCloudConnectEntitlement();
            var result = new CloudConnectEntitlementAndUsage(entitlement);
            return result;
        }

        public void RequestSentinelSupportTicket(long sentinelID, string name, string email, string problem, string log)
        {
            SendSupportTicket(name, email, problem, log);

            _selfHostedPingServerService.SendSentinelSupportTicketMessage(sentinelID);
        }

        public async Task<WebSessionSnapshot[]> GetSessionsList()
        {
            var snapshots = await _selfHostedPingServerService.GetSessionsList();
            return snapshots.Select(sessionData => new WebSessionSnapshot(sessionData)).ToArray();
        }

        public Task<long> GetSampleCountForSession(string sessionID, int pingServerId)
        {
            return _selfHostedPingServerService.GetSampleCountForSession(sessionID);
        }

        public async Task PerformSessionListCommand(SessionListCommand command)
        {
            _ = Log.P(_logger, 2, "PSSL", "Perform command Start");
            var userAccessFilter = await _userManager.GetUserAccessFilter(_currentUserService.CurrentUser);
            _ = await _selfHostedPingServerService.PerformSessionListCommand(command.ListCommand, (sessionID, idsOfSummaries) => userAccessFilter.HasAccess(idsOfSummaries));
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
            var user = _currentUserService.CurrentUser;
            var id = summaryId?.Replace(StringTable.GetString27(), string.Empty);
            var pingServerSummary = GetSummariesForUser(user).FirstOrDefault(t => t.ID == id);
            if (pingServerSummary == null)
            {
                return null;
            }
            
            var userPermissionTask = _userManager.SweBA(user, pingServerSummary.ID, pingServerSummary.ID);
            var summarySessions = pingServerSummary.CollectorsValid.Select(t => t.Collector);

            await userPermissionTask;
            bool isUserSharedOrSystemAdmin = userPermissionTask.Result != UserPermissionType.None;

            return new SummaryDTO(pingServerSummary, summarySessions, isUserSharedOrSystemAdmin);
        }

        public ScreenDTO LoadSettingsPage(string screenName, string empty)
        {
            var response = _selfHostedPingServerService.LoadSettingsPage(screenName, empty);
            return new ScreenDTO()
            {
                html = response.HTML,
                serializedTraits = response.SerializedTraits
            };
        }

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
            var response = _selfHostedPingServerService.ResolveScreens(screenName, requestParams, workingState, editableSettings);
            var yitest = await response;

            return yitest;
        }


        public async Task<SummaryDTO> NewSummary(string name)
        {
            ISummary summaryEntity = _selfHostedPingServerService.CreateNewSummary(name);
            return new SummaryDTO(summaryEntity, new ICollector[] { });
        }

        public async Task AddHostToSummary(string hostQuery, string summaryId)
        {
            var ids = ID.CheckForValidID(summaryId);
     
            await _selfHostedPingServerService.AddTarget(ids.ID, hostQuery);
        }

        public async Task RemoveHostFromSummary(string hostQuery, string summaryId)
        {
            var ids = ID.CheckForValidID(summaryId);
            await _selfHostedPingServerService.RemoveTarget(hostQuery, ids.ID);
        }

        public async Task RenameSummary(string webSummaryId, string newName)
        {
            var serverSummaryId = webSummaryId.Substring(4); // Remove WEB_
            await _selfHostedPingServerService.RenameSummary(serverSummaryId, newName);
        }

        public async Task CloseSummary(string webSummaryId)
        {
            var serverSummaryId = webSummaryId.Substring(4); // Remove WEB_
            await _selfHostedPingServerService.CloseSummary(serverSummaryId);
        }

        public async Task CloseSession(string webId)
        {
            var webSessionId = webId.Substring(4); // Remove WEB_
            var webSessionCollector = await _selfHostedPingServerService.GetCollectorBySessionID(webSessionId);

            await _selfHostedPingServerService.CloseSession(new[] { webSessionCollector.UniqueSessionID });

            await _eventBroadcastingService.BroadcastClosure(webSessionId, webSessionCollector.TargetName, webSessionCollector.DBSummaryIDs);
        }

        public async Task UpdateConfigForCollector(string webId, string configId)
        {
            var webSessionId = webId.Substring(4); // Remove WEB_
            var webSessionCollector = await _selfHostedPingServerService.GetCollectorBySessionID(webSessionId);
            await _selfHostedPingServerService.UpdateConfigForCollector(webSessionCollector, configId);
        }

        public async Task UpdateTraceIntervalForCollector(string webId, TimeSpan newTraceInterval)
        {
            var webSessionId = webId.Substring(4); // Remove WEB_
            var webSessionCollector = await _selfHostedPingServerService.GetCollectorBySessionID(webSessionId);
            await _selfHostedPingServerService.UpdateTraceIntervalForCollector(webSessionCollector, newTraceInterval);
        }

        public async Task<List<SummaryDTO>> GetSummaries()
        {
            var user = _currentUserService.CurrentUser;
            var userAccessFilter = await _userManager.GetUserAccessFilter(user);
            var pingServerSummaries = await _selfHostedPingServerService.GetSummaries(userAccessFilter.HasAccess);
            var summaryDTOs = pingServerSummaries.Select(t => new SummaryDTO(t, t.CollectorsValid.Select(ss => ss.Collector)));
            return summaryDTOs.ToList();
        }

        public string[] GetTraceHistory()
        {
            return _selfHostedPingServerService.GetTraceHistory();
        }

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

        public async Task PauseCollector(string webId)
        {
            var parts = ID.CheckForValidID(webId);
            await _selfHostedPingServerService.Pause(parts.ID);
        }

        public async Task ResumeCollector(string webId)
        {
            var parts = ID.CheckForValidID(webId);
            await _selfHostedPingServerService.ResumeCollector(parts.ID);
        }


        public Task<int> AddFeedback(F.Feedback newFeedback)
        {
            throw new NotImplementedException(StringTable.GetString28());
        }


        public async Task<byte[]> GetPP2Data(string sessionID, DateTime beginRange, DateTime endRange, int MaxSampleCount)
        {
            return await _selfHostedPingServerService.GetPP2Data(sessionID, beginRange, endRange, MaxSampleCount);
        }

        public async Task<string> ImportPP2File(string summaryId, byte[] fileBytes)
        {
            var plvSessionId = await _selfHostedPingServerService.ImportPP2File(summaryId, fileBytes);

            var targetId = ID.For(B.Bigfoot_Assailed_Borrower.n()).For(plvSessionId);

            return targetId;
        }
    }
}
