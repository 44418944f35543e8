/*
 * Declares a store that saves, loads and clears a stored payload. It also enumerates the payloads
 * it holds through the IPayload interface.
 */
using System.Collections.Generic;

namespace Sockets
{
    public interface ISessionStore
    {
        void Save(StoredPayload processable);

        StoredPayload Load();

        void Clear();

        System.Collections.Generic.IEnumerable<IPayload> Payloads { get; }
    }
}
