/*
 * Builds the per-host trace graph rows for a summary, a cross-server agent view, a live share link
 * or a single target, and runs a few per-host actions on collectors. GetTraceGraphRowsDTO first
 * resolves the given ID into a summary, an agent or a local collector. If the caller sent one
 * request with no ID, that request is expanded into one request per host for its time window. Each
 * request ID is split into a session part and an optional host number, and the matching
 * collector's stats become a row. The other methods parse the same ID shape and act on the
 * collector it names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SharedWebAPI.Models;
using StringStore;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : SharedWebAPI.Services.IWebDataService
    {
        public async Task<TraceGraphRowsDTO> GetTraceGraphRowsDTO(string[] columnNames, SharedWebAPI.Services.ListType listType, string uniqueID, IRowUpdateRequest[] requests)
        {
            SentinelDTO agent = null;
            ICollector target = null;
            ISummary summary = null;

            //load all agents
            var agents = await GetAgentsListWithDetails();

            // The resolved type can switch from LiveShare to Summary or CrossServer, but the
            // original listType still picks the column definitions and decides row numbering
            // further down.
            var resolvedListType = listType;

            if (listType == SharedWebAPI.Services.ListType.LiveShare && _context != null)
            {
                
                // to avoid GUID formatting issues, we will JUST DEAL in strings

                // expects user/password
                var splitLink = uniqueID.Split('/');

                // When the ID does not split into exactly two parts, resolvedListType stays
                // LiveShare and control falls through to the target branch below, which treats
                // uniqueID as a session ID.
                if (splitLink.Length == 2)
                {
                    string liveShareID = splitLink[0];
                    string liveSharePW = splitLink[1];

                    // query for share link
                    var liveShareLink = await _context.LiveShareLinks.FirstOrDefaultAsync(x => x.ShareId == liveShareID && x.SecurePW == liveSharePW);
                    // A link that matches no stored share ID and password pair is an access error,
                    // not an empty result.
                    if (liveShareLink == null)
                        throw new UnauthorizedAccessException();

                    // parse resulting identifier
                    var parsedId = SentinelQuery.Create(liveShareLink.SummaryID);

                    // A stored ID that does not parse as an agent query is taken to be a summary
                    // ID.
                    if (parsedId.GetKind() == IdKind.None)
                    {
                        // RESOLVED AS A SUMMARY ID
                        uniqueID = liveShareLink.SummaryID;
                        resolvedListType = SharedWebAPI.Services.ListType.Summary;
                    }
                    else
                    {
                        // RESOLVED AS An Agent
                        agent = agents.FirstOrDefault(x => x.UniqueID == parsedId);

                        // The result then has no rows and no Details.
                        if (agent == null)
                            //...but the agent was missing, so return an empty set
                            return new TraceGraphRowsDTO();

                        uniqueID = liveShareLink.SummaryID;
                        resolvedListType = SharedWebAPI.Services.ListType.CrossServer;

                    }
                }
            }

            // get the SUMMARY or TARGET/COLLECTOR we are using
            if (resolvedListType == SharedWebAPI.Services.ListType.Summary)
            {
                //summary list.
                var unformattedSummaryID = IdCodec.Decode(uniqueID.Remove(0, 4));

                // The first four characters of the ID are dropped before decoding, so a shorter ID
                // makes String.Remove throw.
                summary = _selfHostedPingServerService.FindSummaryByUniqueID(unformattedSummaryID);

                if (summary == null)
                    throw new Exception(StringTable.GetString83() + uniqueID + StringTable.GetString42());
            }
            else if (resolvedListType == SharedWebAPI.Services.ListType.CrossServer)
            {

                var webSummaryId = SentinelQuery.Create(uniqueID);

                //find agent with same unique id as the select
                agent = agents.FirstOrDefault(x => x.UniqueID == webSummaryId);

                // An unknown agent gives an empty result rather than an exception.
                if (agent == null)
                    return new TraceGraphRowsDTO();
            }
            else
            {
                //target list
                var split = uniqueID.Split(new[] { StringTable.GetString43() }, StringSplitOptions.RemoveEmptyEntries);

                //find a local collector that is running for the selected Target Id 
                target = await _selfHostedPingServerService.GetCollectorBySessionID(split.First());

                if (target == null)
                    throw new Exception(StringTable.GetString84() + uniqueID + StringTable.GetString42());
                // From here on, uniqueID holds the collector ID, which feeds the target column
                // definitions and the returned UniqueID.
                uniqueID = target.CollectorID;
            }

            // A single request with an empty ID means all rows for its window, so it is replaced
            // by one request per host, with times converted to UTC once.
            if (requests.Length == 1 && string.IsNullOrEmpty(requests[0].ID))
            {
                var start = requests[0].Start.ToUniversalTime();
                var end = requests[0].End.ToUniversalTime();

                if (resolvedListType == SharedWebAPI.Services.ListType.Summary)
                {
                    // Each summary item becomes one request over the same window.
                    requests = summary.Items.Select(x => new TargetHostDTO(x, start, end) as IRowUpdateRequest).ToArray();
                }
                else if (resolvedListType == SharedWebAPI.Services.ListType.CrossServer)
                {
                    var sessions = await _selfHostedPingServerService.GetAllStoredSessions();

                    // A session is kept only if it started at or after start and is still running
                    // or ended by end. A session that began before start is left out even if it
                    // overlaps the window.
                    var filteredSessions = sessions.Where(x => x.StartTime >= start && (x.IsRunning || x.EndTime <= end));

                    requests = filteredSessions.Select(x => new TargetHostDTO(x) as IRowUpdateRequest).ToArray();
                }
                else
                {
                    // Host IDs come from the stats at the single instant end. If no stats come
                    // back, the target yields no requests and no rows.
                    int[] hosts = target.GetTraceStats(end, end, new int[0])?.GetHostIDs() ?? new int[0];

                    requests = hosts.Select(x => new TargetHostDTO(target, x, start, end) as IRowUpdateRequest).ToArray();
                }

            }

            var dataCollection = new List<TraceGraphRowDTO>(requests.Length);
            var statDefs = _selfHostedPingServerService.GetStatDefs();
            // Summary and LiveShare requests both use summary column definitions, keyed by the
            // possibly rewritten uniqueID.
            var columnDefs = (listType == SharedWebAPI.Services.ListType.Summary || listType == SharedWebAPI.Services.ListType.LiveShare) ? _selfHostedPingServerService.GetSummaryColDefs(uniqueID) : _selfHostedPingServerService.GetTargetColDefs(uniqueID);

            // An empty columnNames keeps every column. Otherwise, only the definitions with
            // matching names are kept.
            var deserialisedColumnDefs = columnDefs.ToList();

            //full column list can be filtered down. If columnNames is empty, return all cols.
            if (columnNames.Any())
                deserialisedColumnDefs = deserialisedColumnDefs.Where(x => columnNames.Contains(x.ColumnName)).ToList();

            //populate the final grid data for our lovely users. What a team, eh?
            for (int i = 0; i < requests.Length; i++)
            {
                var request = requests[i];

                // For an ID such as "abc", a separator and "3", the session is "abc" and the host
                // is 3. For a bare "abc", the host defaults to 1. int.Parse runs outside the try
                // below, so a non-numeric last part throws out of the whole call.
                var ids = request.ID.Split(new[] { StringTable.GetString43() }, StringSplitOptions.RemoveEmptyEntries);

                var sessionId = ids.First();

                var sentinelId = 1;
                if (ids.Length > 1)
                    sentinelId = int.Parse(ids.Last());

                // An unknown session gives a null collector, so the null-conditional makes host
                // null and the request is skipped.
                var collector = await _selfHostedPingServerService.GetCollectorBySessionID(sessionId);

                var host = collector?.GetHosts(sentinelId).FirstOrDefault();

                // don't try to parse a host that doesn't exist,
                // as it will throw a hissy fit and hold up our draw task:
                if (host != null)
                {
                    TraceGraphRowDTO convertedRow = null;

                    // Any exception while building a row drops only that row. Rows can therefore
                    // hold fewer entries than requests.
                    try
                    {
                        //get the rows that have data
                        var route = collector.GetTraceStatsByHostIDs(new int[] { host.HostID }, request.Start.ToUniversalTime(), request.End.ToUniversalTime(), statDefs.GetNames());
                        route.SetStatDefs(statDefs);

                        // Only one host ID is queried, so its stats sit at index 0. Rows are
                        // numbered from 1 only when the original listType is Target, and get 0
                        // otherwise.
                        var hostData = HostRowFactory.CreateHostRow(collector, host, listType == SharedWebAPI.Services.ListType.Target ? i + 1 : 0, route.GetHostStats()[0]);
                        convertedRow = HostRowFactory.ToTraceGraphRow(hostData, deserialisedColumnDefs);
                        // Edit rights are checked per row against that row's own collector.
                        convertedRow.Editable = await UserPermission(hostData.Collector) == UserPermissionType.Edit;

                        convertedRow.Start = request.Start;
                        convertedRow.End = request.End;
                        convertedRow.TraceStart = collector.GetDataTemporals().Start;
                        convertedRow.TraceEnd = collector.GetDataTemporals().End;
                        // The trace interval is sent in seconds.
                        convertedRow.TraceInterval = collector.GetTraceInterval().TotalSeconds;
                        convertedRow.IsRunning = collector.GetStatus() == CollectorStatus.Running;
                        convertedRow.SentinelId = collector.SentinelID;

                        dataCollection.Add(convertedRow);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            //populate return summary details
            var Result = new TraceGraphRowsDTO
            {
                Rows = dataCollection.ToArray()
            };

            // Details and UniqueID are built from the resolved type, so a live share link reports
            // itself as a summary or an agent view.
            if (resolvedListType == SharedWebAPI.Services.ListType.Summary)
            {
                Result.Details = new SummaryDetailsDTO
                {
                    SummaryName = summary.Name,
                    CanClose = !summary.IncludeRunning,
                    IsAllTargets = summary.IncludeRunning,
                    HostCount = summary.Items.Count,
                    ConfigurationID = summary.ConfigId,
                    Editable = _currentUserService == null ? true : await _currentUserService.HasTargetManagement()
                };
                // The summary ID is rebuilt from the prefix string and the encoded summary session
                // ID.
                Result.UniqueID = StringTable.GetString27() + IdCodec.Encode(summary.SessionId);
            }
            else if (resolvedListType == SharedWebAPI.Services.ListType.CrossServer)
            {
                Result.UniqueID = new SentinelQuery(agent.UniqueID, IdKind.Track).ToString();
                // HostCount is the number of requests, not the number of rows that were actually
                // built.
                Result.Details = new SummaryDetailsDTO
                {
                    SummaryName = agent.Name,
                    CanClose = false,
                    ConfigurationID = GetDefaultConfigID(),
                    HostCount = requests.Length,
                    IsAllTargets = false,
                    Editable = false
                };

            }
            else
            {
                Result.Details = HostRowFactory.CreateTargetDetails(target);
                Result.Details.Editable = await UserPermission(target) == UserPermissionType.Edit;
                Result.UniqueID = uniqueID;
            }

            //populate settings
            var currentSettings = _selfHostedPingServerService.GetCurrentDisplaySettings(Result.Details.ConfigurationID);

            Result.WarningSpeed = currentSettings.LatencyLevelWarn;
            Result.BadSpeed = currentSettings.LatencyLevelCritical;
            Result.GraphScale = currentSettings.ScaleSampleTimesMS;

            //done!
            return Result;
        }

        /// <summary>
        /// Each web ID is converted with SessionIdHolder.FromSessionWebId. Where allowed, the
        /// collector's final-hop-only mode is flipped to the opposite of its current value, so
        /// calling this twice restores the original mode.
        /// </summary>
        public async Task PauseTrace(string[] ids)
        {
            var hasFailure = false;

            foreach (var sessionIdHolder in ids.Select(SessionIdHolder.FromSessionWebId))
            {
                var collector = await GetCollectorBySessionId(sessionIdHolder.CollectorId);

                // A collector is toggled only when SentinelID is empty; otherwise the failure is recorded
                // and the loop goes on, so the other IDs are still toggled before the exception is
                // thrown.
                if (string.IsNullOrEmpty(collector.SentinelID))
                    collector.AdjustRoute(!collector.IsFinalHopOnly(), null);
                else
                    hasFailure = true;
            }

            if (hasFailure)
            {
                string message = StringTable.GetString85();
                // When more than one ID was given, an extra string goes in front of the message.
                message = ids.Length > 1 ? StringTable.GetString86() + message : message;
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Asks the collector named by the ID to resolve the DNS name of one host again. IDs that
        /// begin with the summary prefix are rejected, and the rest need a collector part and a
        /// numeric host part.
        /// </summary>
        public async Task ResolveHost(string ID)
        {
            if (ID.StartsWith(StringTable.GetString27(), StringComparison.OrdinalIgnoreCase))
                throw new Exception(StringTable.GetString87());

            var split = ID.Split(new[] { StringTable.GetString43() }, StringSplitOptions.RemoveEmptyEntries);

            // The part count is checked before the collector lookup. The host number is parsed
            // only after the lookup.
            if (split.Length < 2)
                throw new Exception(StringTable.GetString88());

            //get the collector (globally unique)
            var collector = await GetCollector(split.First());

            if (!int.TryParse(split[1], out var tempHostID))
                throw new Exception(StringTable.GetString89());

            collector.ReResolveDnsName(tempHostID);

        }

        /// <summary>
        /// Uses the same ID rules as ResolveHost. It either renames a host or stores a custom
        /// column value for that host on its collector.
        /// </summary>
        public async Task EditColumnData(string ID, string key, string value)
        {

            if (ID.StartsWith(StringTable.GetString27(), StringComparison.OrdinalIgnoreCase))
                throw new Exception(StringTable.GetString87());

            var split = ID.Split(new[] { StringTable.GetString43() }, StringSplitOptions.RemoveEmptyEntries);

            if (split.Length < 2)
                throw new Exception(StringTable.GetString88());

            //get the collector (globally unique)
            var collector = await GetCollector(split.First());

            if (!int.TryParse(split[1], out var tempHostID))
                throw new Exception(StringTable.GetString89());

            // One reserved key means a rename. Any other key is stored as a custom value under
            // that key.
            if (key == StringTable.GetString90())
                collector.RenameHost(tempHostID, value);
            else
                collector.SetCustomValue(tempHostID, key, value);

        }
    }
}
