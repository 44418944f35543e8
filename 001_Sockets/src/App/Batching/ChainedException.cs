/*
 * An exception type whose three constructors pass an optional message and cause straight to
 * Exception.
 */
using System;

namespace App.Batching
{
    public class ChainedException : Exception
    {
        public ChainedException() : base()
        {
        }

        public ChainedException(string message) : base(message)
        {
        }

        /// <summary>
        /// The cause becomes InnerException, so the earlier failure stays reachable from this one.
        /// </summary>
        public ChainedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
