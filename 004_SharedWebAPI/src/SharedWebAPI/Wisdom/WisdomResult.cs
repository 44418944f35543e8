using System.Collections.Generic;
using BandwidthTests;

namespace SharedWebAPI.Wisdom
{
	/// <summary>
	/// What one insight test found: its verdict, the hosts and time segments it names, its stats and,
	/// when asked for, the per-hop charts behind it.
	/// </summary>
	public class WisdomResponse
	{
		public WisdomTestId					TestID							{ get; set; }
		public string						TestTitle						{ get; set; }
		public WisdomResultEnum				ResultEnum						{ get; set; }
		public string						Title							{ get; set; }
		public string[]						Description						{ get; set; }
		public string						ReadMoreUrl						{ get; set; }
		public List<WisdomHost>				WisdomHosts						{ get; set; }
		public List<WisdomSegments>			WisdomSegments					{ get; set; }
		public List<WisdomStat>				Stats							{ get; set; }
		public List<WisdomTestHopDetail>	HopDetails						{ get; set; }
	}

	/// <summary>
	/// The same result under the name the tests use.
	/// </summary>
	public class WisdomResult : WisdomResponse
	{
	}

	/// <summary>
	/// A hop that a test names, with the score that put it there.
	/// </summary>
	public class WisdomHost
	{
		public string						Name							{ get; set; }
		public int							HopNumber						{ get; set; }
		public int							HostID							{ get; set; }
		public string						UniqueID						{ get; set; }
		public bool							RedHerringLatency				{ get; set; }
		public bool							RedHerringPacketLoss			{ get; set; }
		public double						PearsonScore					{ get; set; }
	}

	/// <summary>
	/// One named figure of a host's trace stats.
	/// </summary>
	public class WisdomStat
	{
		public string						Key								{ get; set; }
		public float						Value							{ get; set; }
	}
}
