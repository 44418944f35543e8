/*
 * Declares alert-side callback signatures and a three-level Severity enum, which the
 * condition-matched and severity-changed callbacks carry.
 */
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Model;

namespace Alerting
{
    public delegate void ItemUpdated(App.Storage.DataRecord record);

    public delegate void CloudAccountUpdated(ICloudConnectAccountUpdatedDelegateArgs args);

    public delegate void Notify();

    /// <summary>
    /// Values follow declaration order, so Info is 0, Warning 1 and Critical 2, and comparing by
    /// value ranks them in that order.
    /// </summary>
    public enum Severity
    {
        Info,
        Warning,
        Critical
    }

    public delegate void SidekickCompleted(ISidekickCommandCompletedArgs args);

    /// <summary>
    /// Unlike the other callbacks here, it takes both the matched condition and the event arguments
    /// that triggered it.
    /// </summary>
    public delegate void AlertConditionMatched(Alert alert, AlertAction action, AlertCondition condition, Severity severity, bool enteringCondition, ITraceEventArgs eventArgs);

    public delegate void SeverityChanged(Severity severity);
}
