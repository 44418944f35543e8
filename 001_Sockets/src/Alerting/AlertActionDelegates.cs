/*
 * Declares two callbacks over an alert and one of its actions; only the handler form adds a
 * configuration id.
 */
using Seldevel.Alerts;

namespace Alerting
{
    public delegate void AlertActionHandler(Alert alert, AlertAction action, string configId);

    public delegate void AlertActionTaken(Alert alert, AlertAction action);
}
