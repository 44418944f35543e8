/*
 * Declares a factory callback that builds a session handle from twelve values, among them an
 * address, an interval, a start time and a collector mode.
 */
using System;
using Seldevel.Controller;

namespace Alerting
{
    public delegate Requests.SessionHandle SessionFactory(string id, System.Net.IPAddress address, string name, string configId, TimeSpan interval, string description, long startTime, CollectorMode mode, string sessionId, string sentinelId, long squadId, bool persist);
}
