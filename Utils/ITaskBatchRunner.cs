/*
 * Contract for running a per-item callback, given item and index, concurrently over an array.
 */
using System.Threading.Tasks;

namespace Utils
{
    public delegate void RunAction<T>(T item, int index); 

    public interface ITaskBatchRunner<T>
    {
        int MaxDegreeOfParallelism { get; set; }
        T[] Collection { get; set; }
        Task Run(RunAction<T> actionWithItem);
    }
}
