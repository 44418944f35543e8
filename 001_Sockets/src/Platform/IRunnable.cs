/*
 * Declares a single operation that takes no arguments and returns nothing.
 */
namespace Platform
{
    public interface IRunnable
    {
        void Execute();
    }
}
