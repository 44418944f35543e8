using System;
using System.Collections.Generic;
using Seldevel.Common;

namespace SharedWebAPI.Wisdom
{
	/// <summary>
	/// A titled group of time segments that a test flags.
	/// </summary>
	public class WisdomSegments
	{
		public string						Title							{ get; set; }
		public List<WisdomSegment>			Segments						{ get; set; }
	}

	/// <summary>
	/// A span of the trace, with the stats of its host over that span when the test adds them.
	/// </summary>
	public class WisdomSegment
	{
		public IDateTimeRange				TimeRange						{ get; set; }
		public List<WisdomStat>				Stats							{ get; set; }
	}

	/// <summary>
	/// A line chart: one value array per series, one time per value.
	/// </summary>
	public class WisdomChart
	{
		public string						Title							{ get; set; }
		public List<string>					Series							{ get; set; }
		public List<double[]>				SeriesData						{ get; set; }
		public List<DateTime>				TimeSeries						{ get; set; }
		public int							TimeBaseUnitStep				{ get; set; }
		public int							ColSize							{ get; set; }
	}
}
