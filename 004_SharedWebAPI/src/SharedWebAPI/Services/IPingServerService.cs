/*
 * Declares the service surface over the ping server layer: collectors and their sessions,
 * summaries, creating traces locally or on a sentinel, sentinel management, stored sessions,
 * settings, licensing and screen pages. Lookups are keyed by different ids, such as collector id,
 * session id and web id, and some come in both sync and async forms. UseLocalPingEngine is the
 * only settable state the contract exposes.
 */
namespace SharedWebAPI.Services
{
    using MetaUI;
    using Newtonsoft.Json;
    using SharedWebAPI.Models;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading.Tasks;
    using Seldevel.Common;
    using Seldevel.Controller;
    using Seldevel.Licensing;
    using Seldevel.Model;
    using Seldevel.PacketGenerator;
    using Seldevel.Persistence;
    using Seldevel.Settings;
    using ScreenService;

    using M = MetaUI;

    public interface IPingServerService
    {
        /// <summary>
        /// Read-write, so callers can switch it at run time; IWebDataService exposes a property of
        /// the same name.
        /// </summary>
        bool UseLocalPingEngine { get; set; }
        string GetSessionIDFromCollectorID(string CollectorID);
        void OnThreadException(Exception ex);
        void SetupServerConnection();
        List<ISummaryDetails> updateSummaryEvents();
        Task<CollectorViewModel> GetVMforCollector(string webID);
        IHost GetHost(CollectorViewModel tgm, string webID);
        Task<SummaryInfo> GetSummary(string summaryID);
        void SvmOnSummaryRenamed(string summaryuniqueid, string newname);
        DisplaySettings GetCurrentDisplaySettings(string configId);
        IScreenResponse LoadPage(string TemplateName, object requestParams, object workingState);
        IScreenResponse LoadSettingsPage(string TemplateName, string NamedConfigServerRoot);
        Task<string> GetSharePageForCollector(string webId);
        List<ISummaryDetails> GetAllSummaryDetails();
        ISummary FindSummaryByUniqueID(string actualSummaryId);
        ICollector GetCollectorByID(string collectorID);
        /// <summary>
        /// Collectors can be looked up by collector id, either sync or through
        /// GetCollectorByIDAsync, and by session id, which is async only.
        /// </summary>
        Task<ICollector> GetCollectorBySessionID(string sessionID);
        IBaseConfiguration[] GetConfigurations();
        ClientSettings GetClientSettings();
        bool IsMagnetoEnabled();
        StatDefinitions GetStatDefs();
        /// <summary>
        /// target may be omitted and then arrives as null, unlike GetSummaryColDefs, whose summary
        /// argument is required.
        /// </summary>
        ColumnDefinitionList GetTargetColDefs(string target = null);
        ColumnDefinitionList GetSummaryColDefs(string summary);
        /// <summary>
        /// The target arrives already split into a normalized name, an IPAddress and a hostname,
        /// and the interval comes as a TimeSpan rather than seconds.
        /// </summary>
        Task<string> CreateNewTraceAsync(string targetInfoNormalizedTarget, IPAddress targetIp, string targetInfoHostname, string configId, TimeSpan traceIntervalTimeSpan, string newSessionID, bool autoStart);
        /// <summary>
        /// Sentinel traces take only a target name and a long agent id, while
        /// GetSentinelConfigLinkID takes its agent id as a string.
        /// </summary>
        Task<string> CreateNewTraceOnSentinel(string targetName, string configId, TimeSpan traceIntervalTimeSpan, long agentId, bool autoStart);
        ISummary CreateNewSummary(string name = "");
        Task<ICollector> GetCollectorByIDAsync(string collectorId);
        bool GetDisplayCloudConnectPage();
        Task<IEnumerable<ClientSentinelInfo>> GetSentinels();
        Task DeleteSentinel(string sentinelId, bool shouldUninstall);
        Task<ClientSentinelInfo> CreateSentinel(string name);
        Task ForceReconnect(string sentinelId);
        Task<string> GetSentinelConfigLinkID(string agentId);
        Task UpdateSentinelName(string sentinelUniqueId, string newName);
        /// <summary>
        /// Both support-ticket methods here are synchronous and return nothing, so callers get no
        /// result to check.
        /// </summary>
        void SendSupportTicket(string name, string email, string problemStatement, string webClientLog);
        Task<string> DeleteSessionAsync(string id);
        Task<string> LoadSession(string id);
        Task<long> GetSampleCountForSession(string sessionId);
        Task<ISessionSnapshot[]> GetAllStoredSessions();
        void SendSentinelSupportTicketMessage(long sentinelId);
        /// <summary>
        /// Returns a named tuple, so callers read Entitled and Running by name instead of Item1 and
        /// Item2.
        /// </summary>
        Task<(int Entitled, int Running)> GetEntitledAndRunningSessionCountForMagnetosAccount();
        ILicense GetLicense();
        string GetDefaultConfigID();
        ServerSettings GetServerSettings();
        string[] GetTraceHistory();
        IPingServer GetPingServer();
        List<IPacketGenInfo> GetPacketConfigs();
        List<INetworkInterfaceData> GetNetworkInterfaces();
        IScreenResponse GetPage(ScreenRequest req);
        ILicenseService GetLicenseService();
        void RenameSummary(string uniqueID, string newName);
        void DeleteSummary(string uniqueID);
        Task<string[]> GetSummaryIdsForCollector(string collectorId, int hostId);
    }
}
