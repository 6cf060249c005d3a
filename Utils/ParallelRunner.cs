/*
 * Runs a callback over every array element with Parallel.For inside a background task, capping
 * concurrency at MaxDegreeOfParallelism. Run completes once every iteration has finished.
 */
using System;
using System.Threading.Tasks;

namespace Utils
{
    public class ParallelRunner<T> : ITaskBatchRunner<T>
    {
        private int _maxDegreeOfParallelism;
        private T[] _collection;
        public int MaxDegreeOfParallelism { get => _maxDegreeOfParallelism; set => _maxDegreeOfParallelism = value; }
        public T[] Collection { get => _collection; set => _collection = value; }
        public ParallelRunner(T[] collection, int maxDegreeOfParallelism)
        {
            this.Collection = collection;
            this.MaxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public async Task Run(RunAction<T> actionWithItem)
        {
            await Task.Factory.StartNew(delegate ()
            {
                var minRange = 0;
                var maxRange = this.Collection.Length;
                var parallelOptions = new ParallelOptions();
                // The constructor does not check this value. ParallelOptions rejects 0 with
                // ArgumentOutOfRangeException when Run executes, and -1 means no limit.
                parallelOptions.MaxDegreeOfParallelism = this.MaxDegreeOfParallelism;

                return Parallel.For(minRange, maxRange, parallelOptions, delegate (int i)
                {
                    try
                    {
                        actionWithItem(Collection[i], i);
                    }
                    catch (Exception eachTaskException)
                    {
                        // Other exceptions from the callback are dropped per item, so the
                        // remaining items keep running. OperationCanceledException is rethrown and
                        // ends the loop, which faults the awaited task.
                        if (eachTaskException is OperationCanceledException)
                        {
                            throw;
                        }
                    }
                }
            );
            });

        }
    }
}
