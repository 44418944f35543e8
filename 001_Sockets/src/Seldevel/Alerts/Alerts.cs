/*
 * Declares four empty alert classes and one empty interface, none with members.
 */
namespace Seldevel.Alerts
{
    public class Alert
    {
    }

    public class AlertAction
    {
    }

    public class AlertCondition
    {
    }

    public class AlertLogEntryModel
    {
    }

    public interface IClientAlertActionEventArgs
    {
    }
}
