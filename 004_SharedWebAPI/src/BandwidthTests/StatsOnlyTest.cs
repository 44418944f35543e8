/*
 * Always returns Pass for this test, carrying only the statistics that BuildStats derives from the
 * context's statistics for the target host at the default hop scope.
 */
using SharedWebAPI.Wisdom;
using App.Resources;

namespace BandwidthTests
{
  internal class StatsOnlyTest : WisdomTestBase
  {
    public StatsOnlyTest() : base(StringTable.GetString143(), WisdomTestId.WanTestC, FeedbackKind.KindThird, false) { }

    internal override WisdomResult Evaluate(TestContext context, bool includeDetails)
    {
      return new WisdomResult
      {
        TestID = GetTestId(),
        TestTitle = GetTitle(),
        ResultEnum = WisdomResultEnum.Pass,
        Stats = BuildStats(context.Statistics, context.GetTargetHost(), HopScope.Default),
      };
    }
  }
}
