/*
 * Declares two callbacks with the same shape, each receiving one set of client alert action event
 * arguments.
 */
using Seldevel.Alerts;

namespace Alerting
{
    public delegate void ClientAlertHandler(IClientAlertActionEventArgs args);

    public delegate void ClientAlertNotified(IClientAlertActionEventArgs args);
}
