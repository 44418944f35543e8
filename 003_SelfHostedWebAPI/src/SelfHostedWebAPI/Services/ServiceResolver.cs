using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// The web program's name resolution (System.Net.Dns); a name that does not resolve gives no
    /// addresses.
    /// </summary>
    public class ServiceResolver
    {
        public async Task<IPAddress[]> ResolveAsync(string hostName)
        {
            try
            {
                return await Dns.GetHostAddressesAsync(hostName);
            }
            catch (SocketException)
            {
                return new IPAddress[0];
            }
        }
    }
}
