/*
 * Passes when the target host has any received count above zero, and otherwise fails as not
 * reachable. Either result gets a description and a read-more string taken from the string table.
 */
using Seldevel.Common;
using Seldevel.Model;
using SharedWebAPI.Wisdom;
using App.Resources;

namespace BandwidthTests
{
  internal class UnreachableTargetTest : WisdomTestBase
  {
    public UnreachableTargetTest() : base(StringTable.GetString138(), WisdomTestId.WanTestB, FeedbackKind.KindThird, true) { }

    internal override WisdomResult Evaluate(TestContext context, bool includeDetails)
    {
      // Only the received count is checked, so a single reply is enough to pass regardless of
      // loss.
      if (context.Statistics.GetReceivedCount(context.GetTargetHost()) > 0)
      {
        WisdomResult wisdomResult = CreateResult(WisdomResultEnum.Pass);
        wisdomResult.Description = new string[] { StringTable.GetString139() };
        wisdomResult.ReadMoreUrl = StringTable.GetString140();
        return wisdomResult;
      }

      WisdomResult pingFailedOnWifi = CreateResult(WisdomResultEnum.Fail_Target_NotReachable);
      pingFailedOnWifi.Description = new string[] { StringTable.GetString141() };
      pingFailedOnWifi.ReadMoreUrl = StringTable.GetString142();
      return pingFailedOnWifi;
    }
  }
}
