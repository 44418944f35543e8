/*
 * Returns a task that a one-shot NSTimer completes after the given time; the timer is scheduled on
 * the calling thread's run loop and fires only while that loop runs.
 */
using System;
using System.Threading.Tasks;

namespace Dialogs
{
    public static class DelayHelper
    {

        public static Task DelayAsync(TimeSpan time)
        {
            var task = new TaskCompletionSource<object>();
            Foundation.NSTimer.CreateScheduledTimer(time, (timer) =>
            {
                task.TrySetResult(null);
            });
            return task.Task;
        }
    }
}
