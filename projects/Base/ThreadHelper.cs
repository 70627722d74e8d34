using System;
using System.Linq;
using System.Threading;

namespace Base
{
    public class ThreadHelper
    {
        /// <summary>
        /// Returns the thread pool's maximum worker thread count, capped at <paramref name="limit"/>,
        /// but never less than 8.
        /// </summary>
        /// <param name="limit">Upper bound for the worker thread count.</param>
        /// <returns>Number of worker threads to use.</returns>
        public static int getMaxThreadCnt(int limit)
        {
            int aWorkerThreads = 8, aCompletionPortThreads = 0;

            ThreadPool.GetMaxThreads(out aWorkerThreads, out aCompletionPortThreads);

            aWorkerThreads = Math.Min(aWorkerThreads, limit);

            // The floor of 8 wins even over a smaller limit, so limit 4 still gives 8; limit 50
            // with 1023 pool threads gives 50.
            return Math.Max(8, aWorkerThreads);
        }
    }
}
