/*
 * Exposes alert log entries only as an enumerable, with no member that changes them.
 */
using System.Collections.Generic;
using Seldevel.Alerts;

namespace Alerting
{
    public interface IAlertLogSource
    {
        System.Collections.Generic.IEnumerable<Seldevel.Alerts.AlertLogEntryModel> Entries { get; }
    }
}
