/*
 * Per-hop debug detail: host id, hop number, name, a details text, and its line and box-plot
 * charts.
 */
using System.Collections.Generic;

namespace SharedWebAPI.Wisdom
{
	public class WisdomTestHopDetail
	{
		public int						HostId							{ get; set; }
		public int						HopNumber						{ get; set; }			
		public string					Name							{ get; set; }
		public string					Details							{ get; set; }
		public List<WisdomChart>		WisdomCharts					{ get; set; }
		public WisdomBoxPlotChart		BoxPlotChart					{ get; set; }
	}
}
