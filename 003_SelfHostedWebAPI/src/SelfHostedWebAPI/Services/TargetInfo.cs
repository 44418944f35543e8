using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// A target as the user entered it: an address, or a host name still to be resolved.
    /// </summary>
    public class TargetInfo
    {
        readonly string _entered;
        readonly IPAddress _address;

        TargetInfo(string entered, IPAddress address)
        {
            _entered = entered;
            _address = address;
        }

        /// <summary>
        /// Reads a target name; an empty name is refused unless allowEmpty is set.
        /// </summary>
        public static TargetInfo Parse(string targetName, bool allowEmpty)
        {
            var entered = (targetName ?? string.Empty).Trim();
            if (entered.Length == 0 && !allowEmpty)
                throw new ArgumentException("No target given", nameof(targetName));
            IPAddress.TryParse(entered, out var address);
            return new TargetInfo(entered, address);
        }

        /// <summary>
        /// The target as the engine takes it: the address when one was entered, else the name.
        /// </summary>
        public string GetNormalizedTarget()
        {
            return _address != null ? _address.ToString() : _entered.ToLowerInvariant();
        }

        /// <summary>
        /// The host name entered; null when an address was entered.
        /// </summary>
        public string GetHostname()
        {
            return _address != null ? null : _entered;
        }

        /// <summary>
        /// The address entered; IPAddress.None when a name was entered.
        /// </summary>
        public IPAddress GetAddress()
        {
            return _address ?? IPAddress.None;
        }
    }

    public static class IpAddressChecker
    {
        /// <summary>
        /// True when the address can't be traced: none, or an any-address.
        /// </summary>
        public static bool IsNoneOrAny(IPAddress address)
        {
            return address == null || address.Equals(IPAddress.None) || address.Equals(IPAddress.Any) || address.Equals(IPAddress.IPv6Any) || address.Equals(IPAddress.IPv6None);
        }
    }

    public static class HostResolver
    {
        /// <summary>
        /// Resolves the target's host name, IPv4 first; IPAddress.None when it has no address.
        /// </summary>
        public static async Task<IPAddress> ResolveAsync(ServiceResolver resolver, TargetInfo targetInfo)
        {
            var name = targetInfo.GetHostname();
            if (string.IsNullOrEmpty(name))
                return IPAddress.None;
            var addresses = await resolver.ResolveAsync(name);
            return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)
                ?? addresses.FirstOrDefault()
                ?? IPAddress.None;
        }
    }
}
