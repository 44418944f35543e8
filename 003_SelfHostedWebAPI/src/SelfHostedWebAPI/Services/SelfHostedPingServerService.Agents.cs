using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SharedWebAPI.Models;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// Stand-ins for the servers this program can't reach: the hub of the remote agents keeps the
    /// agents it is told of (none of them traces), the support tickets are written to the data
    /// folder, and the cloud entitlement answers unpaid.
    /// </summary>
    public partial class SelfHostedPingServerService
    {
        readonly List<ClientSentinelInfo> _sentinels = new List<ClientSentinelInfo>();
        long _lastSentinelId;

        public Task<IEnumerable<ClientSentinelInfo>> GetSentinels()
        {
            return GetSentinels(true);
        }

        public Task<IEnumerable<ClientSentinelInfo>> GetSentinels(bool includeOffline)
        {
            lock (_sentinels)
                return Task.FromResult<IEnumerable<ClientSentinelInfo>>(_sentinels.Where(s => includeOffline || s.IsOnline).ToList());
        }

        public Task<ClientSentinelInfo> CreateSentinel(string name)
        {
            lock (_sentinels)
            {
                var sentinel = new ClientSentinelInfo { ID = ++_lastSentinelId, Name = name, UniqueID = Guid.NewGuid().ToString("N") };
                _sentinels.Add(sentinel);
                return Task.FromResult(sentinel);
            }
        }

        ClientSentinelInfo FindSentinel(string sentinelId)
        {
            lock (_sentinels)
                return _sentinels.FirstOrDefault(s => s.UniqueID == sentinelId || s.ID.ToString() == sentinelId)
                    ?? throw new NotFoundException("No agent " + sentinelId);
        }

        public Task DeleteSentinel(string sentinelId, bool shouldUninstall)
        {
            var sentinel = FindSentinel(sentinelId);
            lock (_sentinels)
                _sentinels.Remove(sentinel);
            return Task.CompletedTask;
        }

        public Task ForceReconnect(string sentinelId)
        {
            FindSentinel(sentinelId);
            return Task.CompletedTask;
        }

        public Task<string> GetSentinelConfigLinkID(string agentId)
        {
            return Task.FromResult(FindSentinel(agentId).UniqueID);
        }

        public Task UpdateSentinelName(string sentinelUniqueId, string newName)
        {
            FindSentinel(sentinelUniqueId).Name = newName;
            return Task.CompletedTask;
        }

        public bool GetDisplayCloudConnectPage()
        {
            return false;
        }

        public void SendSupportTicket(string name, string email, string problemStatement, string webClientLog)
        {
            WriteTicket("ticket", string.Join(Environment.NewLine, name, email, problemStatement, webClientLog));
        }

        public void SendSentinelSupportTicketMessage(long sentinelId)
        {
            WriteTicket("agent-ticket", sentinelId.ToString());
        }

        void WriteTicket(string kind, string text)
        {
            var folder = Path.Combine(DataFolder, "support");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, kind + "-" + DateTime.UtcNow.Ticks + ".txt"), text);
        }

        /// <summary>
        /// No cloud account is paid for: no traces are entitled; the running ones are counted.
        /// </summary>
        public Task<(int Entitled, int Running)> GetEntitledAndRunningSessionCountForMagnetosAccount()
        {
            return Task.FromResult((0, Server.GetRunningCollectorsIDs().Length));
        }
    }
}
