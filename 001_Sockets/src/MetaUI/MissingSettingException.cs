/*
 * Exception for a missing setting, whose constructors pass message and inner exception to
 * Exception.
 */
using System;

namespace MetaUI
{
    public class MissingSettingException : Exception
    {
        public MissingSettingException()
        { }
        public MissingSettingException(string message) : base(message) { }
        public MissingSettingException(string message, Exception inner) : base(message, inner) { }
    }
}
