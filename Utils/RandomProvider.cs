/*
 * Gives each thread its own Random. Each one is seeded from a shared tick-count value that is
 * incremented atomically, so threads that start together still get different seeds.
 */
using System;
using System.Threading;

namespace Utils
{
    public static class RandomProvider
    {
        private static int seed = Environment.TickCount;

        private static ThreadLocal<Random> randomWrapper = new ThreadLocal<Random>(() =>
            new Random(Interlocked.Increment(ref seed))
        );

        public static Random GetThreadRandom()
        {
            return randomWrapper.Value;
        }
    }
}
