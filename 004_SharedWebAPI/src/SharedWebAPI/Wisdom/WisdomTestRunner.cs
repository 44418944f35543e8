using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BandwidthTests;
using Microsoft.Extensions.Logging;
using Seldevel.Common;
using Seldevel.Controller;

namespace SharedWebAPI.Wisdom
{
	/// <summary>
	/// Runs the insight tests on a collector's samples over a time range.
	/// </summary>
	public class WisdomTestRunner
	{
		readonly IPingServer _Server;
		readonly ILogger _Logger;

		public WisdomTestRunner(IPingServer server, ILogger logger)
		{
			_Server = server;
			_Logger = logger;
		}

		/// <summary>
		/// Every insight test, new, in the order they run.
		/// </summary>
		public IEnumerable<WisdomTestBase> GetAllTests(bool includeDetails)
		{
			return CreateAllTests();
		}

		internal static WisdomTestBase[] CreateAllTests()
		{
			return new WisdomTestBase[]
			{
				new EchoFirewallCheck(), new UnreachableHopsCheck(), new HostListCheck(), new RedHerringMergeCheck(),
				new HopLossCorrelationCheck(), new HostCountRule(), new HopDetectionRule(), new PacketLossTest(),
				new LatencyHopTest(), new StatsOnlyTest(), new UnreachableTargetTest(), new SustainedBandwidthTest(),
				new SustainedLatencyTest(), new SustainedPacketLossTest(), new JitterCheck()
			};
		}

		/// <summary>
		/// The last periodMinutes of the session's samples, or all of them when it has fewer.
		/// </summary>
		public Task<DateTimeRange> GetDefaultTimeRange(string collectorId, int periodMinutes)
		{
			IDateTimeRange samples = FindCollector(collectorId).GetDataTemporals();
			DateTime start = samples.End.AddMinutes(-periodMinutes);
			return Task.FromResult(new DateTimeRange(start > samples.Start ? start : samples.Start, samples.End));
		}

		/// <summary>
		/// Runs the tests one after another on the collector's samples within the range and hands
		/// each result to progress as it comes.
		/// </summary>
		public Task<WisdomInsight> RunTargetWisdomTests(string collectorId, IDateTimeRange range, IEnumerable<WisdomTestBase> tests, bool includeDetails, Action<WisdomResult> progress)
		{
			ICollector collector = FindCollector(collectorId);
			return Task.Run(() =>
			{
				TestContext context = new TestContext(collector, range);
				List<WisdomResult> results = new List<WisdomResult>();
				foreach (WisdomTestBase test in tests)
				{
					WisdomResult result = Run(test, context, includeDetails, _Logger);
					results.Add(result);
					progress?.Invoke(result);
				}
				return new WisdomInsight(range.Start, range.End, results.ToArray());
			});
		}

		/// <summary>
		/// The test's result; a test that cannot judge the data (none in the range) is not relevant.
		/// </summary>
		internal static WisdomResult Run(WisdomTestBase test, TestContext context, bool includeDetails, ILogger logger)
		{
			WisdomResult result;
			try
			{
				result = test.Evaluate(context, includeDetails);
			}
			catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentException || ex is IndexOutOfRangeException)
			{
				logger?.LogWarning(ex, "Insight test {TestId} could not judge the data", test.GetTestId());
				result = new WisdomResult { ResultEnum = WisdomResultEnum.NotRelevant, Description = new[] { ex.Message } };
			}
			result.TestID = test.GetTestId();
			result.TestTitle = result.TestTitle ?? test.GetTitle();
			return result;
		}

		ICollector FindCollector(string collectorId)
		{
			return _Server.GetCollectorByID(collectorId) ?? throw new ArgumentException("No collector " + collectorId, nameof(collectorId));
		}
	}
}
