/*
 * Process-wide flags for whether a synchronisation run or its tail is active.
 */
namespace ElveRen.Synchronization
{
    public static class SynchronizationProcessStatus
    {
        public static bool SYNC_IS_IN_PROCESS { get; set; } = false;
        public static bool SYNC_TAIL_IS_ACTIVE { get; set; } = false;
    }
}
