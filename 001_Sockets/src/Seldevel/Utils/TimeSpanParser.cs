/*
 * Turns a TimeSpan into a short list of units that skips zero parts, and reads such a list, or
 * standard TimeSpan text, back into a TimeSpan. Text that TimeSpanToDisplay writes matches the
 * unit pattern and parses back to the same value. Text the pattern does not match is left to
 * TimeSpan.Parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Seldevel.Utils
{
    /// <summary>
    /// Shows a TimeSpan as units ("1d 2h 3m 4s 5ms") and reads such text, or "hh:mm:ss", back.
    /// </summary>
    public static class TimeSpanParser
    {
        /// <summary>
        /// ms comes before m in the alternation, so "5ms" is read as milliseconds and not as five
        /// minutes followed by a stray s. A fraction such as "1.5h" is allowed.
        /// </summary>
        static readonly Regex Part = new Regex(@"(\d+(?:\.\d+)?)\s*(ms|d|h|m|s)", RegexOptions.IgnoreCase);

        public static string TimeSpanToDisplay(TimeSpan timeSpan)
        {
            List<string> parts = new List<string>();
            if (timeSpan.Days != 0) parts.Add(timeSpan.Days + "d");
            if (timeSpan.Hours != 0) parts.Add(timeSpan.Hours + "h");
            if (timeSpan.Minutes != 0) parts.Add(timeSpan.Minutes + "m");
            if (timeSpan.Seconds != 0) parts.Add(timeSpan.Seconds + "s");
            if (timeSpan.Milliseconds != 0) parts.Add(timeSpan.Milliseconds + "ms");
            // Example: 1 day, 2 hours and 5 seconds gives "1d 2h 5s", and TimeSpan.Zero gives
            // "0s".
            return parts.Count == 0 ? "0s" : string.Join(" ", parts);
        }

        public static TimeSpan TimeSpanFromString(string timeString)
        {
            MatchCollection matches = Part.Matches(timeString ?? string.Empty);
            // Text with no unit, such as "01:30:00", falls through to the invariant-culture
            // TimeSpan.Parse, which throws on text it cannot read.
            if (matches.Count == 0)
                return TimeSpan.Parse(timeString, CultureInfo.InvariantCulture);

            TimeSpan result = TimeSpan.Zero;
            foreach (Match match in matches)
            {
                // Text between and around matches is ignored, and repeated units add up: "1.5h
                // 30m" gives 2 hours.
                double value = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                switch (match.Groups[2].Value.ToLowerInvariant())
                {
                    case "d": result += TimeSpan.FromDays(value); break;
                    case "h": result += TimeSpan.FromHours(value); break;
                    case "m": result += TimeSpan.FromMinutes(value); break;
                    case "s": result += TimeSpan.FromSeconds(value); break;
                    default: result += TimeSpan.FromMilliseconds(value); break;
                }
            }
            return result;
        }
    }
}
