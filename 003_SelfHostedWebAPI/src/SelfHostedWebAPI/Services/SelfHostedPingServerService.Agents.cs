using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AgentHub;
using Seldevel.Controller;
using SharedWebAPI.Models;
using SupportDesk;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// The remote agents (sentinels), their account's entitlement and the support tickets, over the
    /// stand-ins of the agents' hub and of the support service (stubs/), both kept in the data
    /// folder. The hub's agents run on this machine: a trace started on one is run by the engine
    /// here, marked with the agent's IDs.
    /// </summary>
    public partial class SelfHostedPingServerService
    {
        AgentHubServer _agentHub;
        SupportTicketService _supportTickets;

        /// <summary>
        /// The connection to the agents' hub, made on first use.
        /// </summary>
        public AgentHubServer AgentHub
        {
            get
            {
                lock (_lock)
                {
                    if (_agentHub == null)
                    {
                        _agentHub = new AgentHubServer(Path.Combine(DataFolder, "agenthub"));
                        _agentHub.TraceRunner = RunAgentTrace;
                        _agentHub.AgentRemoved += (agent, uninstalled) => CloseAgentTraces(agent.ID);
                        _agentHub.AccountUpdated += _broadcaster.CloudConnectAccountUpdated;
                    }
                    return _agentHub;
                }
            }
        }

        SupportTicketService SupportTickets
        {
            get
            {
                lock (_lock)
                    return _supportTickets ??= new SupportTicketService(Path.Combine(DataFolder, "tickets"));
            }
        }

        public Task<IEnumerable<ClientSentinelInfo>> GetSentinels()
        {
            return GetSentinels(false);
        }

        /// <summary>
        /// The account's agents with their open sessions; onlineOnly leaves out the agents that are
        /// not connected.
        /// </summary>
        public Task<IEnumerable<ClientSentinelInfo>> GetSentinels(bool onlineOnly)
        {
            var collectors = Server.GetCollectors();
            return Task.FromResult<IEnumerable<ClientSentinelInfo>>(AgentHub.GetAgents()
                .Where(a => !onlineOnly || a.IsOnline)
                .Select(a => ToSentinelInfo(a, collectors))
                .ToList());
        }

        static ClientSentinelInfo ToSentinelInfo(HubAgent agent, ICollector[] collectors)
        {
            return new ClientSentinelInfo
            {
                ID = agent.ID,
                UniqueID = agent.UniqueID,
                Name = agent.Name,
                SecurityKey = agent.SecurityKey,
                Configured = agent.Configured,
                IsOnline = agent.IsOnline,
                LastMessageDateTime = agent.LastMessageDateTime,
                MachineName = agent.MachineName,
                MachineID = agent.MachineID,
                Platform = agent.Platform,
                Version = agent.Version,
                TargetVersion = agent.TargetVersion,
                ServiceRunning = agent.ServiceRunning,
                ClientDetails = agent.ClientDetails,
                TotalSessions = agent.TotalSessions,
                OpenSessions = collectors.Count(c => c.SquadID == agent.ID && c.IsLive),
            };
        }

        public async Task<ClientSentinelInfo> CreateSentinel(string name)
        {
            var agent = await AgentHub.CreateAgent(name);
            return ToSentinelInfo(agent, Server.GetCollectors());
        }

        /// <summary>
        /// The ID of a listed agent; an unknown one is not found.
        /// </summary>
        string Known(string sentinelId)
        {
            return AgentHub.GetAgents().Any(a => a.UniqueID == sentinelId || a.ID.ToString() == sentinelId) ? sentinelId
                : throw new NotFoundException("No agent " + sentinelId);
        }

        public Task DeleteSentinel(string sentinelId, bool shouldUninstall)
        {
            AgentHub.Delete(Known(sentinelId), shouldUninstall);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Drops the agent's connection to the hub and returns a new one, not yet signed in.
        /// </summary>
        public Task<AgentConnection> ForceSentinelReconnect(string sentinelId)
        {
            return Task.FromResult(AgentHub.ForceReconnect(Known(sentinelId)));
        }

        public async Task ForceReconnect(string sentinelId)
        {
            var connection = await ForceSentinelReconnect(sentinelId);
            await connection.ConnectAndPerformInitialAuthentication(true);
        }

        public Task<string> GetSentinelConfigLinkID(string agentId)
        {
            return Task.FromResult(AgentHub.Find(Known(agentId)).ConfigLinkID);
        }

        public Task UpdateSentinelName(string sentinelUniqueId, string newName)
        {
            AgentHub.Rename(Known(sentinelUniqueId), newName);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The agents' page is shown once the account has agents or traces it paid for.
        /// </summary>
        public bool GetDisplayCloudConnectPage()
        {
            return AgentHub.EntitledTraces > 0 || AgentHub.GetAgents().Length > 0;
        }

        public void SendSupportTicket(string name, string email, string problemStatement, string webClientLog)
        {
            SupportTickets.Submit(name, email, problemStatement, webClientLog);
        }

        /// <summary>
        /// Asks the agent, through the hub, to send its own part of a support ticket.
        /// </summary>
        public void SendSentinelSupportTicketMessage(long sentinelId)
        {
            Known(sentinelId.ToString());
            AgentHub.SendMessage(sentinelId, "SendSupportTicket");
        }

        /// <summary>
        /// The traces the account paid for (the hub's answer) and the agent traces running now.
        /// </summary>
        public Task<(int Entitled, int Running)> GetEntitledAndRunningSessionCountForMagnetosAccount()
        {
            var running = Server.GetCollectors().Count(c => c.SquadID > 0 && c.IsLive);
            return Task.FromResult((AgentHub.EntitledTraces, running));
        }

        /// <summary>
        /// The hub hands the trace to the agent, which starts it at once.
        /// </summary>
        public Task<string> CreateNewTraceOnSentinel(string targetName, string configId, TimeSpan traceIntervalTimeSpan, long agentId, bool autoStart)
        {
            Known(agentId.ToString());
            return AgentHub.StartTrace(agentId, targetName, configId, traceIntervalTimeSpan);
        }

        /// <summary>
        /// How an agent runs a trace: through the engine on this machine.
        /// </summary>
        async Task<string> RunAgentTrace(HubAgent agent, string target, string configId, TimeSpan interval)
        {
            var collector = (ICollector)await Task.Run(() => Server.CreateCollector(target, null, null,
                string.IsNullOrEmpty(configId) ? Server.GetDefaultConfigID() : configId, interval, agent.Name, 0,
                CollectorMode.AllHops, null, agent.UniqueID, agent.ID, true));
            OnCollectionStatus(new CollectorStatusEventArgs { Action = CollectorAction.Started, CollectorID = collector.CollectorID, Status = collector.GetStatus() });
            AddToHistory(target);
            return collector.CollectorID;
        }

        void CloseAgentTraces(long agentId)
        {
            foreach (var collector in Server.GetCollectors().Where(c => c.SquadID == agentId))
                collector.Close(false);
        }
    }
}
