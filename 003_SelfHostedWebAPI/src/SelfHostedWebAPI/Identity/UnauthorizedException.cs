using System;

namespace SelfHostedWebAPI.Identity
{
    /// <summary>
    /// Raised when a caller cannot be signed in or has no account; the message is meant for the
    /// caller.
    /// </summary>
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException(string message) : base(message)
        {
        }
    }
}
