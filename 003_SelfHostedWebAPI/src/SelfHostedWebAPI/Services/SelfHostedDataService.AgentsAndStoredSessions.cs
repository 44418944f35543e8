/*
 * Exposes agent (sentinel) and stored-session operations for the web API by forwarding each call
 * to _selfHostedPingServerService and converting its results into web DTOs. No other state is kept
 * here, and the methods need no particular call order. Session commands are dispatched by type,
 * and summary lookup searches the list from GetSummaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using SharedWebAPI.Services;
using SharedWebAPI.Models;
using StringStore;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : IWebDataService
    {
        public async Task<SentinelDTO[]> GetAgentsList()
        {
            IEnumerable<ClientSentinelInfo> sentinels = await _selfHostedPingServerService.GetSentinels();
            // The null-conditional makes a null sentinel collection yield a null array rather than
            // an empty one.
            return sentinels?.Select(a => new SentinelDTO(a)).ToArray();
        }

        public async Task ForceReconnect(string sentinelId)
        {
            await _selfHostedPingServerService.ForceReconnect(sentinelId);
        }

        public async Task<string> GetAgentDownloadLink(string agentId)
        {
            string linkId = await _selfHostedPingServerService.GetSentinelConfigLinkID(agentId);
            // The link is the fixed prefix from the string table followed directly by the
            // sentinel's link ID, with no separator added.
            return StringTable.GetString97() + linkId;
        }

        public async Task RenameSentinel(string sentinelUniqueID, string newName)
        {
            // The name arrives percent-encoded, so "My%20Agent" is stored as "My Agent".
            string unescapedName = Uri.UnescapeDataString(newName);
            await _selfHostedPingServerService.UpdateSentinelName(sentinelUniqueID, unescapedName);
        }

        public async Task<CloudConnectEntitlementAndUsage> GetEntitlementUsage()
        {
            (int entitled, int running) = await _selfHostedPingServerService.GetEntitledAndRunningSessionCountForMagnetosAccount();
            // The service returns the entitled and running session counts as a tuple, which are
            // copied into EntitledTraces and ActiveTraces.
            return new CloudConnectEntitlementAndUsage
            {
                ActiveTraces = running,
                EntitledTraces = entitled
            };
        }

        public async Task<WebSessionSnapshot[]> GetSessionsList()
        {
            ISessionSnapshot[] sessions = await _selfHostedPingServerService.GetAllStoredSessions();
            return sessions.Select(s => new WebSessionSnapshot(s)).ToArray();
        }

        public async Task PerformSessionListCommand(SessionListCommand command)
        {
            // Load and Delete handle the IDs one at a time, awaiting each before the next. Refresh
            // needs no action here, and any other type throws.
            if (command.Type == SessionListCommandType.Load)
            {
                foreach (string id in command.IDs)
                {
                    await _selfHostedPingServerService.LoadSession(id);
                }
            }
            else if (command.Type == SessionListCommandType.Delete)
            {
                foreach (string id in command.IDs)
                {
                    await _selfHostedPingServerService.DeleteSessionAsync(id);
                }
            }
            else if (command.Type != SessionListCommandType.Refresh)
            {
                throw new Exception(string.Format(StringTable.GetString98(), command.Type));
            }
        }

        public async Task<SummaryDTO> FindSummary(string summaryId)
        {
            List<SummaryDTO> summaries = await GetSummaries();
            // Returns null when no summary has a matching UniqueID.
            return summaries.FirstOrDefault(s => s.UniqueID == summaryId);
        }
    }
}
