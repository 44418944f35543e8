/*
 * Declares a class with no members, so it carries no state.
 */
namespace Seldevel.ExceptionManagement
{
    public class ExceptionBundle
    {
    }
}
