/*
 * Declares storage-side callbacks for values, host changes, status and host filtering, plus two
 * enums of two values each.
 */
using System.Collections.Generic;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Model;

namespace App.Storage
{
    public delegate void ValueCallback(object value);

    public delegate void HostChangeCallback(Seldevel.Model.IHost host, int count);

    /// <summary>
    /// Unlike the other delegates here, it returns a bool, so a caller can use it as a predicate
    /// over hosts.
    /// </summary>
    public delegate bool HostFilter(Seldevel.Model.IHost host, string id);

    public enum Phase
    {
        Idle,
        Active
    }

    /// <summary>
    /// Completion is reported as a separate flag, so it does not have to be inferred from the
    /// progress value.
    /// </summary>
    public delegate void StatusCallback(int id, System.Collections.Generic.Dictionary<int, SessionInfo> sessions, float progress, bool finished);

    public enum Choice
    {
        Enabled,
        Disabled
    }
}
