// Stand-in for Xamarin.Essentials' MainThread (Xamarin.Essentials): runs work on PhoneHost's main thread.
using System;
using System.Threading.Tasks;
using PhoneHost;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The phone's main (UI) thread.
    /// </summary>
    public static class MainThread
    {
        /// <summary>
        /// Whether the caller runs on the main thread.
        /// </summary>
        public static bool IsMainThread => Phone.IsMainThread;

        /// <summary>
        /// Runs the action on the main thread: at once when called there, else later.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                Phone.BeginInvokeOnMainThread(action);
            }
        }

        /// <summary>
        /// Runs the action on the main thread; the task ends when it has run.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Action action)
        {
            if (IsMainThread)
            {
                action();
                return Task.FromResult(true);
            }
            return Phone.InvokeAsync(action);
        }

        /// <summary>
        /// Runs the asynchronous function on the main thread; the task ends when the function's task ends.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (IsMainThread)
            {
                return funcTask();
            }
            return Phone.InvokeAsync(funcTask);
        }
    }
}
