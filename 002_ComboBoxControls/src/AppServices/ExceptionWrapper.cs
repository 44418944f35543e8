using System;
using System.Threading.Tasks;

namespace AppServices
{
    /// <summary>
    /// An exception as it goes into an error report, with the time it was caught. The shared
    /// instance from GetHandler() handles exceptions that no caller can take.
    /// </summary>
    public class ExceptionWrapper
    {
        static readonly ExceptionWrapper handler = new ExceptionWrapper(null);

        ExceptionWrapper(Exception exception)
        {
            Exception = exception;
            Time = DateTime.Now;
        }

        public Exception Exception { get; }

        public DateTime Time { get; }

        public static ExceptionWrapper Wrap(Exception exception) => new ExceptionWrapper(exception);

        /// <summary>
        /// Reports an exception, with its message as the comment.
        /// </summary>
        public static Task ReportAsync(Exception exception) => ErrorReporter.ReportAsync(Wrap(exception), exception.Message);

        public static ExceptionWrapper GetHandler() => handler;

        /// <summary>
        /// Writes the exception to the error output and reports it; a failing report is written
        /// out too, never thrown.
        /// </summary>
        public async void Handle(Exception exception)
        {
            Console.Error.WriteLine(exception);
            try
            {
                await ReportAsync(exception);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }
    }
}
