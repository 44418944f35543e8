/*
 * Declares an empty public class with no members or behaviour.
 */
namespace Alerting
{
    public class RequestMessage
    {
    }
}
