// Stand-in for the hub server that commands an account's remote agents (sentinels), and for the
// agents themselves. The hub keeps what it is told (agents created with their security key and
// download link, renamed, deleted with or without uninstalling, reconnected, traces started on
// them, messages sent to them) in a file in the folder the program gives it. Every agent is played
// on this machine: a trace started on it is handed to the runner the program gives, which runs it
// through the program's own engine. The account's entitlement is billing: no traces are entitled
// until a caller sets it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace AgentHub
{
    /// <summary>
    /// Runs a trace for an agent on this machine and returns the session ID.
    /// </summary>
    public delegate Task<string> AgentTraceRunner(HubAgent agent, string target, string configId, TimeSpan interval);

    public class AgentHubServer
    {
        readonly object _lock = new object();
        readonly string _file;
        readonly List<HubAgent> _agents;
        int _entitledTraces;

        public AgentHubServer(string folder)
        {
            Directory.CreateDirectory(folder);
            _file = Path.Combine(folder, "agents.json");
            _agents = File.Exists(_file) ? JsonSerializer.Deserialize<List<HubAgent>>(File.ReadAllText(_file)) : new List<HubAgent>();
        }

        public AgentTraceRunner TraceRunner { get; set; }

        /// <summary>
        /// Raised when an agent is deleted; the flag tells whether it was uninstalled too.
        /// </summary>
        public event Action<HubAgent, bool> AgentRemoved;

        /// <summary>
        /// Raised when the account changes: an agent created, renamed or deleted, or the entitlement set.
        /// </summary>
        public event Action AccountUpdated;

        public int EntitledTraces
        {
            get { lock (_lock) return _entitledTraces; }
        }

        public void SetEntitlement(int traces)
        {
            lock (_lock) _entitledTraces = traces;
            AccountUpdated?.Invoke();
        }

        public HubAgent[] GetAgents()
        {
            lock (_lock) return _agents.Where(a => !a.Deleted).ToArray();
        }

        /// <summary>
        /// Finds a listed agent by its unique ID or by its number.
        /// </summary>
        public HubAgent Find(string id)
        {
            lock (_lock)
            {
                var agent = _agents.FirstOrDefault(a => !a.Deleted && (a.UniqueID == id || a.ID.ToString() == id));
                return agent ?? throw new KeyNotFoundException("No agent " + id);
            }
        }

        /// <summary>
        /// Creates the agent; its installer runs on this machine and connects at once.
        /// </summary>
        public async Task<HubAgent> CreateAgent(string name)
        {
            HubAgent agent;
            lock (_lock)
            {
                agent = new HubAgent
                {
                    ID = _agents.Count == 0 ? 1 : _agents.Max(a => a.ID) + 1,
                    UniqueID = Guid.NewGuid().ToString("N"),
                    Name = name,
                    SecurityKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
                    ConfigLinkID = Guid.NewGuid().ToString("N"),
                    LastMessageDateTime = DateTime.UtcNow,
                };
                _agents.Add(agent);
                Save();
            }
            await new AgentConnection(this, agent.UniqueID, agent.SecurityKey).ConnectAndPerformInitialAuthentication(false);
            AccountUpdated?.Invoke();
            return agent;
        }

        public void Rename(string id, string name)
        {
            lock (_lock)
            {
                Find(id).Name = name;
                Save();
            }
            AccountUpdated?.Invoke();
        }

        public void Delete(string id, bool uninstall)
        {
            HubAgent agent;
            lock (_lock)
            {
                agent = Find(id);
                agent.Deleted = true;
                agent.IsOnline = false;
                if (uninstall)
                {
                    agent.Uninstalled = true;
                    agent.ServiceRunning = false;
                }
                Save();
            }
            AgentRemoved?.Invoke(agent, uninstall);
            AccountUpdated?.Invoke();
        }

        /// <summary>
        /// Drops the agent's connection and gives it a new one to sign in again with.
        /// </summary>
        public AgentConnection ForceReconnect(string id)
        {
            lock (_lock)
            {
                var agent = Find(id);
                agent.IsOnline = false;
                Save();
                return new AgentConnection(this, agent.UniqueID, agent.SecurityKey);
            }
        }

        internal void Authenticate(string uniqueID, string securityKey, bool reconnect)
        {
            lock (_lock)
            {
                var agent = Find(uniqueID);
                if (agent.SecurityKey != securityKey)
                    throw new UnauthorizedAccessException("Wrong security key for agent " + uniqueID);
                var version = typeof(AgentHubServer).Assembly.GetName().Version.ToString();
                agent.Configured = true;
                agent.IsOnline = true;
                agent.ServiceRunning = true;
                agent.Connections++;
                agent.LastMessageDateTime = DateTime.UtcNow;
                agent.MachineName = Environment.MachineName;
                agent.MachineID = Environment.MachineName + "-" + agent.UniqueID.Substring(0, 8);
                agent.Platform = (int)Environment.OSVersion.Platform;
                agent.Version = version;
                agent.TargetVersion = version;
                agent.ClientDetails = RuntimeInformation.OSDescription;
                if (reconnect)
                    agent.Messages.Add("Reconnected");
                Save();
            }
        }

        /// <summary>
        /// Starts a trace on the agent, which runs it through the runner and answers with its
        /// session ID.
        /// </summary>
        public async Task<string> StartTrace(long agentID, string target, string configId, TimeSpan interval)
        {
            var agent = Find(agentID.ToString());
            if (!agent.IsOnline)
                throw new InvalidOperationException("Agent " + agent.Name + " is offline");
            if (TraceRunner == null)
                throw new InvalidOperationException("No trace runner");
            var sessionID = await TraceRunner(agent, target, configId, interval);
            lock (_lock)
            {
                agent.TotalSessions++;
                agent.LastMessageDateTime = DateTime.UtcNow;
                Save();
            }
            return sessionID;
        }

        public void SendMessage(long agentID, string message)
        {
            lock (_lock)
            {
                Find(agentID.ToString()).Messages.Add(message);
                Save();
            }
        }

        void Save()
        {
            File.WriteAllText(_file, JsonSerializer.Serialize(_agents));
        }
    }
}
