/*
 * Finds the exception type by name in the assembly of UpgradeHelper. It then checks that WithStack
 * gives a never-thrown instance a stack trace.
 */
using System;
using System.Linq;
using Dialogs;
using Xunit;

namespace Tests.ComboBoxControls
{
    public class OldDatabaseSupportExceptionTests
    {
        [Fact]
        public void WithStackGivesTheSameExceptionAStackTrace()
        {
            var type = typeof(UpgradeHelper).Assembly.GetTypes().Single(t => t.Name == "OldDatabaseSupportException");
            var exception = (Exception)Activator.CreateInstance(type);
            Assert.Null(exception.StackTrace);

            // WithStack must return the very instance it was called on, now carrying a trace that
            // names the WithStack frame.
            var result = type.GetMethod("WithStack").Invoke(exception, null);

            Assert.Same(exception, result);
            Assert.Contains("WithStack", exception.StackTrace);
        }
    }
}
