using System;

namespace Utils
{
    /// <summary>
    /// Calls optional progress listeners; a missing listener is skipped.
    /// </summary>
    public static class ListenerCaller
    {
        /// <summary>
        /// Reports value as a share of total in whole percent, e.g. 37.5 of 100 gives 37.
        /// </summary>
        public static void Progress(Action<int> listener, double value, int total)
        {
            listener?.Invoke((int)(100.0 * value / total));
        }

        /// <summary>
        /// The percentage is passed as given; -1 means no percentage is known.
        /// </summary>
        public static void Progress(Action<string, int> listener, string action, int percentage)
        {
            listener?.Invoke(action, percentage);
        }
    }
}
