/*
 * Creates, restarts and revives trace collectors through the self-hosted ping server service. A
 * target name is parsed, and if no positive agent ID is given and its address is none or any, the
 * host name is resolved first. A positive agent ID sends the trace to the sentinel path with the
 * raw target name instead. Restarting reads a collector's settings, closes it and builds a fresh
 * collector from them. Session IDs are split on a separator string: the first part names the
 * collector, and the second part, where used, is a host ID.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SharedWebAPI.Services;
using StringStore;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace SelfHostedWebAPI.Services
{
	public partial class SelfHostedDataService : IWebDataService
	{
		#region Public API

		public async Task<ICollector> CreateCollector(string targetName, string configId, double? traceInterval, long? agentId, byte? persistenceMode)
		{
			TargetInfo targetInfo = TargetInfo.Parse(targetName, false);
			IPAddress targetIP = targetInfo.GetAddress();
			// Resolution only runs when there is no positive agent ID, so an agent-bound target
			// keeps a none or any address.
			if (IpAddressChecker.IsNoneOrAny(targetIP) && (!agentId.HasValue || agentId <= 0))
			{
				targetIP = await HostResolver.ResolveAsync(_resolver, targetInfo);
				if (IpAddressChecker.IsNoneOrAny(targetIP))
					throw new Exception(StringTable.GetString91() + targetName + StringTable.GetString92());
			}

			// A null interval defaults to 2500 ms, so the trace runs every 2.5 seconds.
			TimeSpan traceIntervalTimeSpan = TimeSpan.FromMilliseconds(traceInterval ?? 2500d);
			ICollector collector = await CreateCollector(targetName, targetIP, targetInfo, configId, traceIntervalTimeSpan, agentId);

			if (persistenceMode.HasValue)
			{
				// The byte is cast straight to SessionPersistenceMode after the collector exists;
				// without a value the collector keeps its own mode.
				await collector.SetPersistenceMode((SessionPersistenceMode)persistenceMode.Value);
			}

			return collector;
		}

		public async Task<ICollector> CreateCollector(string targetName, IPAddress targetIP, TargetInfo targetInfo, string configId, TimeSpan traceIntervalTimeSpan, long? agentId = null)
		{
			string sessionId;
			// A null, zero or negative agent ID all take the local trace path.
			if (agentId == null || agentId <= 0)
				sessionId = await _selfHostedPingServerService.CreateNewTraceAsync(
					targetInfo.GetNormalizedTarget(), targetIP, targetInfo.GetHostname(), configId, traceIntervalTimeSpan, null, true);
			else
				sessionId = await _selfHostedPingServerService.CreateNewTraceOnSentinel(targetName, configId, traceIntervalTimeSpan, agentId.Value, false);

			// The new session ID is looked up again; a missing collector throws rather than
			// returning null.
			var collector = await _selfHostedPingServerService.GetCollectorByIDAsync(sessionId);

			if (collector == null)
				throw new Exception(StringTable.GetString93() + sessionId);

			return collector;
		}

		public async Task<string> CreateNewTrace(string targetName, string configId, double? traceInterval, long? agentId, byte? persistenceMode)
		{
			var collector = await CreateCollector(targetName, configId, traceInterval, agentId, persistenceMode);
			return collector.CollectorID;
		}

		public async Task<string> ResetAndRestart(string sessionId)
		{
			string[] idParts = sessionId.Split(new string[] { StringTable.GetString43() }, StringSplitOptions.None);
			var collector = await ResetAndRestart(idParts);
			return collector.CollectorID + StringTable.GetString94();
		}

		public async Task<UserPermissionType> GetCurrentUserPermissionTypeAsync()
		{
			if (_userManager != null)
			{
				// When a user manager exists, Edit is granted only if there is no current-user
				// service or it reports target management. Without a user manager, Edit is always
				// granted.
				if (_currentUserService == null || (await _currentUserService.HasTargetManagement()))
					return UserPermissionType.Edit;
			}
			else
				return UserPermissionType.Edit;

			return UserPermissionType.ViewOnly;
		}
		public async Task<ICollector> ResetAndRestart(string[] idParts)
		{
			// Create Collector by Copying First Session
			ICollector collector = await GetCollector(idParts.First());
			string configId = await collector.GetConfigurationIDAsync();
			TimeSpan traceInterval = await collector.GetTraceIntervalAsync();
			string targetName = collector.GetOriginalTargetWithAlias();
			var persistenceMode = await collector.GetPersistenceModeAsync();

			// SquadID becomes the agent ID, so a zero or negative value recreates the trace
			// locally with address resolution.
			long agentId = collector.SquadID;

			// The old collector is closed before the new one is created, so a failed creation
			// leaves neither running.
			collector.Close(false);

			// The interval round-trips through milliseconds; for example, 2.5 s goes back in as
			// 2500.
			return await CreateCollector(targetName, configId, traceInterval.TotalMilliseconds, agentId, (byte)persistenceMode);
		}

		public async Task ReviveSessionToPingServerSummary(string summaryId, string[] sessionIds)
		{
			ISummary summary = GetPingServerSummary(summaryId);

			foreach (string sessionId in sessionIds)
			{
				ICollector newCollector = await ResetAndRestart(sessionId.Split(new string[] { StringTable.GetString43() }, StringSplitOptions.None));
				// Each session is restarted even when summary.IncludeRunning holds; only adding the host is
				// skipped.
				if(!summary.IncludeRunning)
					await summary.AddHost(newCollector.CollectorID, newCollector.TargetHost.HostID);
			}
		}

		public async Task ReviveSessionToSentinelDetails(string summaryId, string sessionId)
		{
			ISummary summary = GetPingServerSummary(summaryId);

			if (!summary.IncludeRunning)
			{
				string[] idParts = sessionId.Split(new string[] { StringTable.GetString43() }, StringSplitOptions.None);
				ICollector oldCollector = await GetCollector(idParts.First());
				// When the ID has no second part, a table string is parsed instead; int.Parse
				// throws if the text is not an integer.
				await summary.AddHost(oldCollector.CollectorID, int.Parse(idParts.ElementAtOrDefault(1) ?? StringTable.GetString95()));
			}
		}

		public async Task<ICollector> GetCollector(string sessionID)
		{
			// A missing session raises an exception, so callers never receive null.
			var collector = await _selfHostedPingServerService.GetCollectorBySessionID(sessionID);
			if (collector == null)
			{
				throw new Exception(StringTable.GetString96() + sessionID + StringTable.GetString42());
			}
			return collector;
		}
		#endregion
	}
}
