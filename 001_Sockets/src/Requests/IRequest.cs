/*
 * Declares two empty interfaces, one for requests and one for responses.
 */
namespace Requests
{
    public interface IRequest
    {
    }

    public interface IResponse
    {
    }
}
