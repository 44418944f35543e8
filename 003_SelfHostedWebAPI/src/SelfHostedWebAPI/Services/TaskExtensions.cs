using System;
using System.Threading.Tasks;

namespace SelfHostedWebAPI.Services
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Hands the task's failure to the handler instead of leaving it unobserved.
        /// </summary>
        public static Task Catch(this Task task, Action<Exception> handler)
        {
            return task.ContinueWith(t => handler(t.Exception?.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
