/*
 * Holds a span of time as two settable DateTime values behind an interface; the parameterless
 * constructor leaves both at DateTime.MinValue, and the other stores start and end as given.
 */
using System;

namespace Seldevel.Common
{
    /// <summary>
    /// A span of time from Start to End.
    /// </summary>
    public interface IDateTimeRange
    {
        DateTime Start { get; set; }

        DateTime End { get; set; }
    }

    public class DateTimeRange : IDateTimeRange
    {
        public DateTimeRange()
        {
        }

        public DateTimeRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }
}
