using System.Threading.Tasks;

namespace BrilaRo.Utilities.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets the task run on without being awaited; its exception is observed, so it is never
        /// rethrown as an unobserved task exception.
        /// </summary>
        public static void Forget(this Task task)
        {
            task.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
