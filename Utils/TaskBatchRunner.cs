/*
 * Runs a callback over an array in fixed-size batches on a background task. Each batch starts up
 * to MaxDegreeOfParallelism tasks and waits for all of them before the next batch begins.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Utils
{
    public class TaskBatchRunner<T> : ITaskBatchRunner<T>
    {
        private int _maxDegreeOfParallelism;
        private T[] _collection;
        public int MaxDegreeOfParallelism { get => _maxDegreeOfParallelism; set => _maxDegreeOfParallelism = value; }
        public T[] Collection { get => _collection; set => _collection = value; }

        int totalCount = 0;

        public TaskBatchRunner(T[] collection, int parallelismLimit)
        {
            // Limits below 1 become 1, so the batch step in Run always advances.
            if (parallelismLimit < 1)
            {
                parallelismLimit = 1;
            }

            this.Collection = collection;

            this.totalCount = Collection.Length;
            this.MaxDegreeOfParallelism = parallelismLimit;
        }

        public async Task Run(RunAction<T> actionWithItem)
        {
            await Task.Factory.StartNew(delegate ()
            {
                for (int batchStart = 0; batchStart < totalCount; batchStart += this.MaxDegreeOfParallelism)
                {
                    // The last batch can be short: 10 items with a limit of 4 give batches of 4, 4
                    // and 2.
                    int takeCount = Math.Min(this.MaxDegreeOfParallelism, totalCount - batchStart);

                    var batchTasks = new Task[takeCount];

                    for (int indexInBatch = 0; indexInBatch < takeCount; indexInBatch++)
                    {
                        CancellationRaiser.MayBeAborted(this);

                        // This is declared inside the loop body, so each task's closure captures
                        // its own index.
                        var itemInCollectionIndex = indexInBatch + batchStart;

                        var item = Collection[itemInCollectionIndex];

                        var eachTask = Task.Factory.StartNew(delegate ()
                        {
                            actionWithItem(item, itemInCollectionIndex);
                        });

                        batchTasks[indexInBatch] = eachTask;
                    }

                    // If any task fails, WaitAll throws AggregateException, which skips the later
                    // batches and faults Run.
                    Task.WaitAll(batchTasks);
                }
            });
        }
    }
}
