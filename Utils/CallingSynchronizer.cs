using System;
using System.Threading;

namespace Utils
{
    /// <summary>
    /// Lets at most the given number of callers run their delegates at the same time.
    /// </summary>
    public class CallingSynchronizer
    {
        private readonly SemaphoreSlim _semaphore;

        public CallingSynchronizer(int slots)
        {
            _semaphore = new SemaphoreSlim(slots, slots);
        }

        public void Synchronize(Action action)
        {
            Synchronize<object>(() =>
            {
                action();
                return null;
            });
        }

        public T Synchronize<T>(Func<T> func)
        {
            _semaphore.Wait();
            try
            {
                return func();
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
