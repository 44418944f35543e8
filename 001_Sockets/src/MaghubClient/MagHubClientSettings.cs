/*
 * Declares an empty public class with no members or behaviour.
 */
namespace MaghubClient
{
    public class MagHubClientSettings
    {
    }
}
