using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Licensing;

namespace Seldevel.PacketGenerator
{
    public class PacketInformation
    {
    }

    /// <summary>
    /// One packet type a configuration can trace with, and the licence mode it needs.
    /// </summary>
    public class PacketGenInfo : IPacketGenInfo
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public GenericPacketType GenericPacketType { get; set; }
        public LicenseStatusMode RequiredLicenseMode { get; set; }

        /// <summary>
        /// The ID of the packet type a new configuration takes.
        /// </summary>
        public static string DefaultID => ID_Of(GenericPacketType.ICMP);

        public static string ID_Of(GenericPacketType type)
        {
            return type.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// One packet type per supported protocol: echo (ICMP) needs no licence, the others a
        /// licensed mode.
        /// </summary>
        public static List<IPacketGenInfo> GetPacketTypes()
        {
            return Enum.GetValues<GenericPacketType>()
                .Where(t => t != GenericPacketType.Unsupported)
                .Select(t => (IPacketGenInfo)new PacketGenInfo
                {
                    ID = ID_Of(t),
                    Name = t.ToString(),
                    GenericPacketType = t,
                    RequiredLicenseMode = t == GenericPacketType.ICMP ? LicenseStatusMode.Unlicensed : LicenseStatusMode.Licensed,
                })
                .ToList();
        }
    }

    public interface IPacketGeneratorSettings
    {
    }
}
