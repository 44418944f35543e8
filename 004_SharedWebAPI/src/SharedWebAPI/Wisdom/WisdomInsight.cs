using System;

namespace SharedWebAPI.Wisdom
{
	/// <summary>
	/// The results of the insight tests run over one time range of a session.
	/// </summary>
	public class WisdomInsight
	{
		public WisdomInsight(DateTime startTime, DateTime endTime, WisdomResponse[] results)
		{
			StartTime = startTime;
			EndTime = endTime;
			Results = results;
		}

		public DateTime						StartTime						{ get; }
		public DateTime						EndTime							{ get; }
		public WisdomResponse[]				Results							{ get; }
	}
}
