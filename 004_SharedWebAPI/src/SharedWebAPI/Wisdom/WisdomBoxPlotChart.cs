/*
 * Named box-plot chart: a title over its list of entries.
 */
using System.Collections.Generic;

namespace SharedWebAPI.Wisdom
{
	public class WisdomBoxPlotChart
	{
		public string						Title						{ get; set; }

		public List<WisdomBoxPlotData>		Data						{ get; set; }
	}
}
