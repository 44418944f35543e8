/*
 * Exposes TimeSpanParser's static conversions between TimeSpan and text as instance methods,
 * passing arguments and results through unchanged.
 */
using System;
using Seldevel.Utils;

namespace ScriptEngine
{
    public class JavascriptHelper
    {
        public string TimeSpanToDisplay(TimeSpan timeSpan)
        {
            return TimeSpanParser.TimeSpanToDisplay(timeSpan);
        }

        public TimeSpan TimeSpanFromString(string timeString)
        {
            return TimeSpanParser.TimeSpanFromString(timeString);
        }
    }
}
