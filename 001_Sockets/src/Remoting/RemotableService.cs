using System;

namespace Remoting
{
    /// <summary>
    /// Carries messages between a remoted service and its clients.
    /// </summary>
    public interface IServerTransport
    {
    }

    /// <summary>
    /// A service that a transport can publish under its contract ID.
    /// </summary>
    public abstract class RemotableService : IDisposable
    {
        protected RemotableService(IServerTransport transport, string contractID, bool publish)
        {
            Transport = transport;
            ContractID = contractID;
            Published = publish;
        }

        public IServerTransport Transport { get; private set; }

        public string ContractID { get; set; }

        public bool Published { get; private set; }

        public virtual void Dispose()
        {
            Transport = null;
            Published = false;
        }
    }
}
