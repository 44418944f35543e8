/*
 * Declares a disposable reverse resolver from an address to host names, optionally including
 * aliases.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security;

namespace Sockets
{
    public interface IResolver : System.IDisposable
    {
        string[] Resolve(System.Net.IPAddress address, bool includeAliases);
    }
}
