using System.Threading.Tasks;

namespace Requests
{
    /// <summary>
    /// Ties each request handler to its response type through T0.
    /// </summary>
    public interface IRequestHandler<T0> : IRequest where T0 : IResponse
    {
        Task<T0> ExecuteRequest(Alerting.RequestMessage request);
    }
}
