using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrilaRo.Utilities.Helpers
{
    /// <summary>
    /// Runs work on the Xamarin.Forms main thread; each returned task finishes when the work has
    /// finished, and carries its exception.
    /// </summary>
    public static class TaskHelpers
    {
        /// <summary>
        /// How often WaitWhile checks its condition.
        /// </summary>
        private const int _waitWhileDelayMilliseconds = 25;

        public static Task OnMainThreadAsync(Action action)
        {
            return Device.InvokeOnMainThreadAsync(action);
        }

        public static Task OnMainThreadAsync(Func<Task> funcTask)
        {
            return Device.InvokeOnMainThreadAsync(funcTask);
        }

        public static Task<T> FuncOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            return Device.InvokeOnMainThreadAsync(funcTask);
        }

        /// <summary>
        /// Finishes once the condition is false.
        /// </summary>
        public static async Task WaitWhile(Func<bool> condition)
        {
            while (condition())
            {
                await Task.Delay(_waitWhileDelayMilliseconds);
            }
        }
    }
}
