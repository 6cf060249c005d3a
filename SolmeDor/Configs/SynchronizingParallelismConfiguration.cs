/*
 * Mutable static thread limits for CRM detail downloads and item interpretation.
 */
namespace SolmeDor.Configs
{
    public static class SynchronizingParallelismConfiguration
    {
        public static int MaxThreadsInCrmDetailsDownloading = 3;
        public static int MaxThreadsInItemsInterpretation = 1;
    }
}
