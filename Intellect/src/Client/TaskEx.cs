/*
 * Lets a caller stop waiting on a task: an unfinished task gets a continuation that ends cancelled
 * once the token fires, while the original task keeps running.
 */
using System.Threading;
using System.Threading.Tasks;


namespace Intellect.Client
{
    public static class TaskEx
    {
        public static Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            if (!task.IsCompleted)
                return task.ContinueWith(completedTask => completedTask.GetAwaiter().GetResult(),
                    cancellationToken, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            return task;
        }
    }
}
