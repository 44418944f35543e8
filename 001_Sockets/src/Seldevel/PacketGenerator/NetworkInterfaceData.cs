/*
 * Lists every network interface the operating system reports as an INetworkInterfaceData, keeping
 * the adapter's ID and a display name built from its name and description. It applies no filter,
 * so down and loopback adapters are included, in the order the system returns them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// A network interface of this machine, as System.Net.NetworkInformation reports it.
    /// </summary>
    public class NetworkInterfaceData : INetworkInterfaceData
    {
        public string ID { get; set; }
        public string DisplayName { get; set; }

        public static List<INetworkInterfaceData> GetLocalInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Select(ni => (INetworkInterfaceData)new NetworkInterfaceData
                {
                    // The description is added in parentheses only when it is non-empty and
                    // differs from the name; for example, name "eth0" with description "Gigabit
                    // adapter" gives "eth0 (Gigabit adapter)", while a matching or empty
                    // description leaves just "eth0".
                    ID = ni.Id,
                    DisplayName = string.IsNullOrEmpty(ni.Description) || ni.Description == ni.Name ? ni.Name : ni.Name + " (" + ni.Description + ")",
                })
                .ToList();
        }
    }
}
