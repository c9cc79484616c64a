using System;
using System.Threading.Tasks;

namespace DalleLia
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Runs a task without awaiting it; an exception goes to onException when one is given.
        /// </summary>
        public static async void SafeFireAndForget(this Task task, bool continueOnCapturedContext, Action<Exception> onException)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception ex)
            {
                onException?.Invoke(ex);
            }
        }
    }
}
