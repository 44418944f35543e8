/*
 * Declares a delegate type for handlers that receive a single exception.
 */
using System;

namespace Platform
{
    public delegate void FailureRaised(System.Exception exception);
}
