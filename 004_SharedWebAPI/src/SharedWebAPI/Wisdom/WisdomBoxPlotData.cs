/*
 * One time-stamped box-plot entry: whiskers, quartiles, median and mean, plus outlier values and
 * the spread and shape measures of standard deviation, variance, median absolute deviation,
 * skewness and kurtosis.
 */
using System;

namespace SharedWebAPI.Wisdom
{
	public class WisdomBoxPlotData
	{
		public double				Lower 					{ get; set; }
		public double				Q1 						{ get; set; }
		public double				Median 					{ get; set; }
		public double				Mean 					{ get; set; }
		public double				Q3						{ get; set; }
		public double				Upper					{ get; set; }
		public double[]				Outliers				{ get; set; }
		public DateTime				Time					{ get; set; }
		public double				Skewness				{ get; set; }
		public double				Kurtosis				{ get; set; }
		public double				StdDev					{ get; set; }
		public double				Variance				{ get; set; }
		public double				MedianAbsDev			{ get; set; }
	}
}
