/*
 * Declares an empty public class with no members or behaviour.
 */
namespace Platform
{
    public class FeatureSetting
    {
    }
}
