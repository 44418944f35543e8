/*
 * An exception with a fixed resource message; WithStack throws and catches the instance once so it
 * gets a stack trace before it is returned.
 */
using System;
using Resources;

namespace PingPlotter.Mac
{
    public class OldDatabaseSupportException : Exception
    {
        public OldDatabaseSupportException() : base(Strings.DD) {}

        public OldDatabaseSupportException WithStack()
        {
            try
            {
                throw this;
            }
            catch { }
            return this;
        }
    }
}
