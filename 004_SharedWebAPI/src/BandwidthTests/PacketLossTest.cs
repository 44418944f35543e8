/*
 * Runs a hop detection rule and a hop-loss correlation check on the same context and returns one
 * of their results, relabelled with this test's id and title. The result whose last listed host
 * has the higher Pearson score wins. Otherwise the one that has a last host wins, or, when neither
 * has one, the detection result if it holds more than one hop detail.
 */
using System.Linq;
using App.Resources;
using SharedWebAPI.Wisdom;

namespace BandwidthTests
{
	public class PacketLossTest : WisdomTestBase
	{
		public PacketLossTest()
			: base(StringTable.GetString155(), WisdomTestId.LatencyTestH, FeedbackKind.KindSecond, false)
	    {
	    }
		internal override WisdomResult Evaluate(TestContext context, bool includeDetails)
	    {
			HopDetectionRule lLINKBottleneckIn = new HopDetectionRule();
			WisdomResult lLINKBottleneck = lLINKBottleneckIn.Evaluate(context, includeDetails);

			WisdomHost lLINKBottleneckLast = lLINKBottleneck?.WisdomHosts?.LastOrDefault();

			HopLossCorrelationCheck lLINKBufferingSwingIn = new HopLossCorrelationCheck();
			WisdomResult lLINKBufferingSwing = lLINKBufferingSwingIn.Evaluate(context, includeDetails);

			WisdomHost lLINKBufferingSwingLast = lLINKBufferingSwing?.WisdomHosts?.LastOrDefault();

			WisdomResult lSelected = lLINKBottleneck;
			// Only a strictly higher score from the correlation check displaces the detection
			// result, so ties keep the detection result.
			if (lLINKBottleneckLast != null &&
			    lLINKBufferingSwingLast != null &&
				lLINKBufferingSwingLast.PearsonScore > lLINKBottleneckLast.PearsonScore)
			{
				lSelected = lLINKBufferingSwing;
			}
			else if (lLINKBottleneckLast != null)
				lSelected = lLINKBottleneck;
			else if (lLINKBufferingSwingLast != null)
				lSelected = lLINKBufferingSwing;
			else lSelected = lLINKBottleneck.HopDetails?.Count > 1 ? lLINKBottleneck : lLINKBufferingSwing;
			

			lSelected.TestID = this.GetTestId();
			lSelected.TestTitle = this.GetTitle();
			lSelected.ResultEnum = WisdomResultEnum.NotRelevant;
			
			// Any listed host marks sustained loss, while an empty or missing host list leaves the
			// verdict not relevant.
			if (lSelected.WisdomHosts?.Any() ?? false)
				lSelected.ResultEnum = WisdomResultEnum.Fail_WAN_SustainedPacketLossFound;
			
			return lSelected;
		}
	}
}
