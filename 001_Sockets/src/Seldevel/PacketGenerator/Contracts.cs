/*
 * Declares remoting contracts for network interface data and packet generator info, each with
 * numbered members, and the generic packet types a generator can report.
 */
using Remoting;
using System.ComponentModel.DataAnnotations;
using Seldevel.Licensing;

namespace Seldevel.PacketGenerator
{
    [Contract(1)]
    public interface INetworkInterfaceData
    {
        [Member(1)]
        string ID { get; set; }
        [Member(2)]
        string DisplayName { get; set; }
    }

    /// <summary>
    /// Pairs each generator with its packet type and the license status mode it requires.
    /// </summary>
    [Contract(1)]
    public interface IPacketGenInfo
    {
        [Member(1)]
        string ID { get; set; }
        [Member(2)]
        string Name { get; set; }
        [Member(3)]
        GenericPacketType GenericPacketType { get; set; }
        [Member(4)]
        LicenseStatusMode RequiredLicenseMode { get; set; }
    }

    /// <summary>
    /// Display names give lowercase protocol labels; because Unsupported is last, the three known
    /// types take the values 0 to 2.
    /// </summary>
    public enum GenericPacketType
    {
        [Display(Name = "icmp")]
        ICMP,

        [Display(Name = "udp")]
        UDP,

        [Display(Name = "tcp")]
        TCP,

        [Display(Name = "unsupported")]
        Unsupported
    }
}
