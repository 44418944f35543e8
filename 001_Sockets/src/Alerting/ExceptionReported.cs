/*
 * Declares a callback that receives a single exception bundle.
 */
namespace Alerting
{
    public delegate void ExceptionReported(Seldevel.ExceptionManagement.ExceptionBundle bundle);
}
