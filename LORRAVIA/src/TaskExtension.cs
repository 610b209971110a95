using System.Threading.Tasks;

namespace LORRAVIA
{
    /// <summary>
    /// Continue(...) is shorthand for ConfigureAwait(false). The code after the await may resume on
    /// a thread-pool thread instead of the WPF dispatcher, so it must not touch UI objects without
    /// dispatching back.
    /// </summary>
    public static class TaskExtension
    {
        /// <summary>
        /// Initial implementation of Task extension methods to make it easier and safer to await a Task or ValueTask. 
        /// Nearly every async method in the program should be awaited with these ConfigureAwait versions, otherwise problems can occur within the context of WPF UI threads and generally Task that get awaited
        /// are assumed to be awaited with ConfigureAwait extension of Task. 
        /// While the deadlock danger may not be apparent when using the default SynchronizationContext such as in a Console App, it can become a problem when using a sync context like in WPF. 
        /// Further important reading: 
        /// Using ConfigureAwait(false) when possible:
        /// https://docs.microsoft.com/en-us/archive/msdn-magazine/2013/november/asynchronous-programming-async-await-best-practices#asyncawait-and-scheduling
        /// https://devblogs.microsoft.com/dotnet/configureawait-faq/
        /// https://stackoverflow.com/questions/13489065/best-practice-to-call-configureawait-for-all-server-side-code/19482537#19482537
        /// https://stackoverflow.com/questions/11867456/confusion-about-async-await-task-start-runonui
        /// https://devblogs.microsoft.com/pfxteam/await-task-wait-and-deadlocks-a-subtle-difference/
        /// 
        /// </summary>
        public static bool ShouldAwait(this Task taskToAwait)
        {
            // A null task never needs awaiting.
            if (taskToAwait != null)
            {
                Task task = taskToAwait;
                // IsCompleted is true for RanToCompletion, Faulted and Canceled. Only those states
                // return false, so awaiting a faulted or cancelled task, and seeing its exception,
                // is skipped.
                if (!task.IsCompleted || task.Status == TaskStatus.Running || task.Status == TaskStatus.WaitingToRun || task.Status == TaskStatus.WaitingForActivation)
                    return true;                
            }

            // Reached for null tasks and for tasks already in a final state.
            return false;
        }

        /// <summary>
        /// Awaiting this does not capture the synchronization context.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static System.Runtime.CompilerServices.ConfiguredTaskAwaitable Continue(this Task t) => t.ConfigureAwait(false);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static System.Runtime.CompilerServices.ConfiguredTaskAwaitable<T> Continue<T>(this Task<T> t) => t.ConfigureAwait(false);

        /// <summary>
        /// The ValueTask overloads follow the usual ValueTask rule. Each value should be awaited
        /// only once.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static System.Runtime.CompilerServices.ConfiguredValueTaskAwaitable Continue(this ValueTask t) => t.ConfigureAwait(false);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static System.Runtime.CompilerServices.ConfiguredValueTaskAwaitable<T> Continue<T>(this ValueTask<T> t) => t.ConfigureAwait(false);
    }
}
