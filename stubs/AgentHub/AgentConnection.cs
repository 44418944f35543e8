// Stand-in for the hub server that commands an account's remote agents (sentinels): an agent's
// connection to the hub, which signs in with the agent's security key.
using System.Threading.Tasks;

namespace AgentHub
{
    public class AgentConnection
    {
        readonly AgentHubServer _hub;
        readonly string _uniqueID;
        readonly string _securityKey;

        public AgentConnection(AgentHubServer hub, string uniqueID, string securityKey)
        {
            _hub = hub;
            _uniqueID = uniqueID;
            _securityKey = securityKey;
        }

        public Task ConnectAndPerformInitialAuthentication(bool reconnect)
        {
            _hub.Authenticate(_uniqueID, _securityKey, reconnect);
            return Task.CompletedTask;
        }
    }
}
