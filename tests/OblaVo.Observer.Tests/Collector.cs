using System.Threading;
using OblaVo.Observer;

namespace OblaVo.Observer.Tests
{
    /// <summary>
    /// Starts WeakEventGC on a thread with no SynchronizationContext. Its BackgroundWorker reports an
    /// operation to the current context that never completes, and xunit waits at the end of a test
    /// for every operation started in its context.
    /// </summary>
    static class Collector
    {
        static Collector()
        {
            var thread = new Thread(() => new WeakMulticastDelegate());
            thread.Start();
            thread.Join();
        }

        public static void Start() { }
    }
}
