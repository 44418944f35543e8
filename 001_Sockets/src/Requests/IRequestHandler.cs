using System.Threading.Tasks;

namespace Requests
{
    /// <summary>
    /// Ties each request handler to its response type through TResponse.
    /// </summary>
    public interface IRequestHandler<TResponse> : IRequest where TResponse : IResponse
    {
        Task<TResponse> ExecuteRequest(Alerting.RequestMessage request);
    }
}
