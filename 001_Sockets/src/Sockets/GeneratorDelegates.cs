/*
 * Declares generator callbacks for readiness, naming and error logging, plus a factory that builds
 * meta data from generator info and settings.
 */
using System;
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace Sockets
{
    public delegate void GeneratorReady(IPacketGenerator generator);

    public delegate void GeneratorNamed(IPacketGenerator generator, string name);

    /// <summary>
    /// Unlike the other delegates here, it returns a value: the meta contract from the settings
    /// namespace.
    /// </summary>
    public delegate IMetaStuff MetaStuffFactory(PacketGenInfo info, IPacketGeneratorSettings settings);

    public delegate void ErrorLogged(Exception exception, string message);
}
