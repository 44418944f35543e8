/*
 * Bridges web-facing identifiers to the ping server's collectors and summaries. Most methods parse
 * an incoming web id with SessionIdHolder.FromSessionWebId, resolve a collector through
 * GetCollector or GetCollectorBySessionId, and then act on that collector or on a summary. Summary
 * ids leave GetSummaries as a stored prefix followed by an IdCodec-encoded id, and RenameSummary
 * and DeleteSummary reverse this by dropping four leading characters and decoding. The methods
 * share the injected ping server service, the current user service, the live share handler and the
 * HTTP context accessor.
 */
namespace SelfHostedWebAPI.Services
{
    using SharedWebAPI.Models;
    using SharedWebAPI.Services;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Seldevel.Controller;
    using Seldevel.Model;
    using SummaryRecord = SharedWebAPI.Models.SummaryInfo;

    public partial class SelfHostedDataService : IWebDataService
    {
        /// <summary>
        /// The host number falls back to 1 when the web id carries none. The summary is keyed by
        /// the resolved collector's CollectorID rather than by the parsed id.
        /// </summary>
        public async Task AddHostToSummary(string hostQuery, string summaryId)
        {
            SessionIdHolder id = SessionIdHolder.FromSessionWebId(hostQuery);
            ICollector collector = await this.GetCollector(id.CollectorId);
            ISummary summary = this.GetPingServerSummary(summaryId);
            await summary.AddHost(collector.CollectorID, id.HostNumber ?? 1);
        }
        public async Task RemoveHostFromSummary(string hostQuery, string summaryId)
        {
            SessionIdHolder id = SessionIdHolder.FromSessionWebId(hostQuery);
            ICollector collector = await this.GetCollector(id.CollectorId);
            ISummary summary = this.GetPingServerSummary(summaryId);
            // Unlike AddHostToSummary, removal has no default host number, so it throws before the
            // summary is changed.
            if (!id.HostNumber.HasValue)
            {
                throw new Exception(StringStore.StringTable.GetString107());
            }
            summary.RemoveHost(collector.CollectorID, id.HostNumber.Value);
        }
        /// <summary>
        /// Resolves the collector from the web id and hands it the configuration id.
        /// </summary>
        private async Task SetCollectorConfiguration(string webId, string configId)
        {
            SessionIdHolder id = SessionIdHolder.FromSessionWebId(webId);

            ICollector collector = await this.GetCollector(id.CollectorId);

            collector.SetConfiguration(configId);
        }
        /// <summary>
        /// Resolves the collector the same way and forwards the new interval.
        /// </summary>
        private async Task SetCollectorTraceInterval(string webId, TimeSpan newTraceInterval)
        {
            SessionIdHolder id = SessionIdHolder.FromSessionWebId(webId);
            ICollector collector = await this.GetCollector(id.CollectorId);
            collector.SetTraceInterval(newTraceInterval);
        }

        public async Task<List<SummaryDTO>> GetSummaries()
        {
            string summaryFilter = null;
            // When the request's authentication type matches the stored string and a live share
            // handler exists, the cookie link's summary id is rewritten with Replace and decoded.
            // Only that summary is then returned. A missing link throws, and in every other case
            // the filter stays null and keeps all summaries.
            if (this._httpContextAccessor.HttpContext.User.Identity.AuthenticationType == StringStore.StringTable.GetString0() && this._liveShareAuthHandler != null)
            {
                LiveShareLink cookieLiveShareLink = await this._liveShareAuthHandler.GetCookieLiveShareLinkAsync();
                if (cookieLiveShareLink == null)
                {
                    throw new Exception(StringStore.StringTable.GetString108());
                }
                summaryFilter = IdCodec.Decode(cookieLiveShareLink.SummaryID.Replace(StringStore.StringTable.GetString27(), StringStore.StringTable.GetString5()));
            }
             
            // Both flags are false when there is no current user service. They are awaited before
            // the query because the LINQ lambdas below are synchronous.
            bool canEditAllTargets = this._currentUserService != null && await this._currentUserService.HasTargetManagement();
            bool canEdit = this._currentUserService != null && await this._currentUserService.HasSummaryManagementClaim();
            // Descending order on IsAllTargets puts all-targets summaries first, because true
            // sorts after false. A null name sorts as a fixed stored string. Editable uses the
            // target-management check for all-targets summaries and the summary-management claim
            // for the rest. TargetCount is 0 when Hosts is null.
            return this._selfHostedPingServerService.GetAllSummaryDetails()
                                                    .Where(s => string.IsNullOrEmpty(summaryFilter) ||  summaryFilter == s.UniqueID)
                                                    .OrderByDescending(s => s.IsAllTargets)
                                                    .ThenBy(s => s.Name ?? StringStore.StringTable.GetString78())
                                                    .Select(s => new SummaryDTO() { UniqueID = StringStore.StringTable.GetString27() + IdCodec.Encode(s.UniqueID), Name = s.Name, CanClose = s.Deletable, CanChangeTargets = !s.IsAllTargets, TargetCount = s.Hosts?.Count() ?? 0, IsAllTargets = s.IsAllTargets, Editable = s.IsAllTargets ? canEditAllTargets : canEdit })
                                                    .ToList();
        }

        public async Task PauseCollector(string webId)
        {
            // An empty or null id is ignored silently here, whereas StartCollector passes it
            // straight to the parser.
            if (string.IsNullOrEmpty(webId))
            {
                return;
            }
            SessionIdHolder id = SessionIdHolder.FromSessionWebId(webId);
            ICollector collectorBySessionId = await this.GetCollectorBySessionId(id.CollectorId);
            if (collectorBySessionId == null)
            {
                throw new Exception(StringStore.StringTable.GetString109() + webId + StringStore.StringTable.GetString42());
            }
            collectorBySessionId.Pause();
        }

        public async Task StartCollector(string webId)
        {
            SessionIdHolder id = SessionIdHolder.FromSessionWebId(webId);
            ICollector collectorBySessionId = await GetCollectorBySessionId(id.CollectorId);
            if (collectorBySessionId == null)
            {
                throw new Exception(StringStore.StringTable.GetString109() + webId + StringStore.StringTable.GetString42());
            }
            collectorBySessionId.Start();
        }

        /// <summary>
        /// Serializes the collector's samples between beginRange and endRange, capped by
        /// MaxSampleCount, through the ping server's SavePP2.
        /// </summary>
        public async Task<byte[]> GetTracePP2(string sessionID, DateTime beginRange, DateTime endRange, int MaxSampleCount)
        {
            SessionIdHolder id = SessionIdHolder.FromSessionWebId(sessionID);
            ICollector collector = await this.GetCollectorBySessionId(id.CollectorId);
            byte[] serializedFile = await this._selfHostedPingServerService.GetPingServer().SavePP2(collector.CollectorID, beginRange, endRange, MaxSampleCount, this._selfHostedPingServerService.GetLicense().D());
            return serializedFile;
        }
        public async Task DeletePingServerCollector(string webId)
        {
            SessionIdHolder id = SessionIdHolder.FromSessionWebId(webId);
            // Resolves the collector through the ping server service directly rather than through
            // this class's own helpers, then closes it with false.
            ICollector collector = await this._selfHostedPingServerService.GetCollectorBySessionID(id.CollectorId);
            collector.Close(false);
        }
        public async Task<string> CreatePingServerCollector(string summaryId, byte[] fileBytes)
        {
            SummaryRecord summary = null;
            // A blank summaryId, or one equal to the stored sentinel string, means no summary is
            // involved. Any other id must exist, otherwise the method throws before any file is
            // loaded.
            if (!(string.IsNullOrWhiteSpace(summaryId) || summaryId == StringStore.StringTable.GetString110()))
            {
                summary = await this._selfHostedPingServerService.GetSummary(summaryId);
                if (summary == null)
                {
                    throw new Exception(StringStore.StringTable.GetString111() + summaryId + StringStore.StringTable.GetString112());
                }
            }
            string sessionID = GuidFormatter.Format(System.Guid.NewGuid());
            // The file is loaded under a freshly formatted GUID session id. The returned webId is
            // then used to look up the new collector's target host id.
            string webId = this._selfHostedPingServerService.GetPingServer().LoadPP2(fileBytes, null, -1, false, sessionID, null, false);
            int hostID = (await this._selfHostedPingServerService.GetPingServer().GetCollectorByIDAsync(webId)).TargetHost.HostID;
            if (summary == null)
            {
                // Without a summary, the caller gets the session id and host id combined through a
                // format string. With a summary, the host is added and only the bare session id is
                // returned.
                return string.Format(StringStore.StringTable.GetString113(), sessionID, hostID);
            }
            await summary.AddHost(webId, hostID);
            return sessionID;
        }

        public async Task RenameSummary(string webSummaryId, string newName)
        {
            // Drops the first four characters before decoding, matching the prefix that
            // GetSummaries prepends.
            var summaryId = IdCodec.Decode(webSummaryId.Remove(0, 4));
            this._selfHostedPingServerService.RenameSummary(summaryId, newName);
        }
        public async Task DeleteSummary(string webSummaryId)
        {
            var summaryId = IdCodec.Decode(webSummaryId.Remove(0, 4));
            this._selfHostedPingServerService.DeleteSummary(summaryId);
        }
    }
}
