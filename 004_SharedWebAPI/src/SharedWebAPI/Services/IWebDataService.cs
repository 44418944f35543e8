/*
 * Declares the web-facing data operations. These cover graph data and trace rows, creating and
 * editing traces and summaries, agent management, session lists and sample counts, settings
 * screens, PP2 export and import, wisdom test runs and session comments. Most ids arrive as
 * strings, and several members mirror IPingServerService using web-side types such as DTOs and
 * string screen parameters.
 */
namespace SharedWebAPI.Services
{
    using System;
    using SharedWebAPI.Models;
    using Seldevel.Controller;
    using Seldevel.Licensing;
    using System.Collections.Generic;
    using Seldevel.Settings;
    using SharedWebAPI.Wisdom;
    using System.Threading.Tasks;
    using Seldevel.PacketGenerator;
    using Seldevel.Common;
    using ScreenService;
    using BandwidthTests;

    public interface IWebDataService
    {
        /// <summary>
        /// periodSeconds is a double count of seconds, while UpdateTraceIntervalForCollector takes
        /// a TimeSpan and GetWisdomDefaultTimeRange takes minutes.
        /// </summary>
        Task<DataPointBucketResult> DataPointBuckets(string targetId, DateTime startTime, DateTime endTime, double periodSeconds, bool includeJitter);
        DisplaySettingsDTO GetDisplaySettings(string configId);
        bool GetIsMagneto();
        /// <summary>
        /// listType picks among Summary, Target, LiveShare and Agent; CrossServer has the same
        /// value as Agent, so the two cannot be told apart here.
        /// </summary>
        Task<TraceGraphRowsDTO> BuildTraceGraphRowsDTO(IRowUpdateRequest[] requests, string[] columnNames, ListType listType, string uniqueID);
        ColumnDefDTO[] GetColumnDefs(string uniqueID);
        Task TraceFinalHopOnly(string[] ids);
        Task ReresolveHost(string ID);
        Task UpdateHostValue(string ID, string key, string value);
        /// <summary>
        /// Interval, agent id and persistence mode are all nullable, whereas IPingServerService's
        /// trace creators take a TimeSpan and, for sentinels, a required long agent id.
        /// </summary>
        Task<string> CreateNewTrace(string targetName, string configId, double? traceInterval, long? agentId, byte? persistenceMode = null);
        Task<string> ResetAndRestart(string sessionId);
        /// <summary>
        /// Unlike ResetAndRestart, the summary form takes several session ids at once and returns
        /// no string.
        /// </summary>
        Task ResetAndRestartForSummary(string[] sessionIds, string summaryId);
        Task AddToSummary(string summaryId, string sessionId);
        Task<string> CreateSummary(string description = "");
        Task<SentinelDTO[]> GetAgentsListWithDetails();
        Task<ClientSentinelInfo> CreateAgent(string name);
        Task DeleteAgent(string sentinelId, bool shouldUninstall);
        Task ForceReconnect(string sentinelId);
        Task<string> AgentDownloadLink(string agentId);
        bool GetDisplayCloudConnectPage();
        Task UpdateSentinelName(string sentinelUniqueID, string newName);
        void SendSupportTicket(string name, string email, string problemStatement, string webClientLog);
        Task<CloudConnectEntitlementAndUsage> GetCloudConnectEntitlement();
        void RequestSentinelSupportTicket(long sentinelID, string name, string email, string problem, string log);
        Task<WebSessionSnapshot[]> GetSessionsList();
        /// <summary>
        /// Takes a pingServerId that IPingServerService.GetSampleCountForSession does not take.
        /// </summary>
        Task<long> GetSampleCountForSession(string sessionID, int pingServerId);
        Task PerformSessionListCommand(SessionListCommand command);
        string GetDefaultConfigID();
        Task<ICollector> GetCollectorBySessionId(string sessionId);
        Task<SummaryDTO> GetSummary(string summaryId);
        ScreenDTO LoadSettingsPage(string screenName, string empty);
        List<SettingsDTO> GetConfigurations();
        /// <summary>
        /// GetPage and GetScreen share one signature and take every parameter as a string, where
        /// IPingServerService.LoadPage takes its request and working state as object.
        /// </summary>
        Task<IScreenResponse> GetPage(string screenName, string requestParams, string workingState, string editableSettings);
        Task<SummaryDTO> NewSummary(string name);
        Task<IScreenResponse> GetScreen(string screenName, string requestParams, string workingState, string editableSettings);
        Task<SummaryDTO> GetSummaryByName(string name);
        Task AddHostToSummary(string hostQuery, string summaryId);
        Task RemoveHostFromSummary(string hostQuery, string summaryId);
        Task RenameSummary(string summaryId, string newName);
        Task CloseSummary(string id);
        Task CloseSession(string webId);
        Task UpdateConfigForCollector(string webId, string configId);
        Task UpdateTraceIntervalForCollector(string webId, TimeSpan newTraceInterval);
        Task<List<SummaryDTO>> GetSummaries();
        string[] GetTraceHistory();
        bool UseLocalPingEngine { get; set; }
        ILicense GetLicense();
        Task<string> GetSharePageForCollector(string sessionId);
        List<IPacketGenInfo> GetPacketConfigs();
        List<INetworkInterfaceData> GetNetworkInterfaces();
        Task PauseCollector(string webId);
        Task ResumeCollector(string webId);
        Task<int> AddFeedback(FeedbackDTO newFeedback);
        /// <summary>
        /// Returns raw bytes for a session between two times, limited by an int MaxSampleCount, and
        /// ImportPP2File takes a byte array together with a summary id.
        /// </summary>
        Task<byte[]> GetPP2Data(string sessionID, DateTime beginRange, DateTime endRange, int MaxSampleCount);
        Task<string> ImportPP2File(string summaryId, byte[] file);
        Task<DateTimeRange> GetWisdomDefaultTimeRange(string sessionId, int periodMinutes);
        /// <summary>
        /// testIds is optional and defaults to null, and its ids are WisdomTestId values grouped by
        /// hundreds per category.
        /// </summary>
        Task<WisdomInsight> RunTargetWisdomTests(string sessionId, DateTime startTime, DateTime endTime, bool includeDetails, WisdomTestId[] testIds = null);
        Task<CommentDTO> CreateComment(CommentDTO newComment);
        /// <summary>
        /// Deletion needs both the session web id and the long comment id, while updates take the
        /// whole CommentDTO.
        /// </summary>
        Task DeleteComment(string sessionWebId, long commentId);
        Task UpdateComment(CommentDTO updatedComment);
        Task<IEnumerable<CommentDTO>> GetCommentsForSession(string sessionWebId, DateTime startDate, DateTime endDate);
    }
}
