/*
 * Wraps a value in a task that has already completed with that result, so awaiting it continues at
 * once without scheduling work.
 */
using System.Threading.Tasks;

namespace Valsaria.Utils
{
    public static class TaskUtils
    {

        public static Task<T> TaskFromResult<T>(T result)
        {
            var taskCompletionSource = new TaskCompletionSource<T>();
            taskCompletionSource.SetResult(result);
            return taskCompletionSource.Task;
        }

    }
}
