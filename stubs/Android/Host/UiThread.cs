// Stand-in for Android's main (UI) thread and its looper: one thread running a queue, with a
// synchronization context so that awaits started on it come back to it.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.Host
{
    static class UiThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread thread;
        static int busy;

        internal static readonly ConcurrentQueue<string> Crashes = new ConcurrentQueue<string>();

        internal static bool IsCurrent => Thread.CurrentThread == thread;
        internal static bool Idle => Volatile.Read(ref busy) == 0;

        internal static void Start()
        {
            thread = new Thread(() => {
                SynchronizationContext.SetSynchronizationContext(new Context());
                foreach (Action action in queue.GetConsumingEnumerable()) {
                    try {
                        action();
                    } catch (Exception e) {
                        // An exception escaping a main-thread callback ends an Android app; here
                        // it is kept in Crashes and the queue goes on.
                        Crashes.Enqueue(Describe(e));
                    }
                    Interlocked.Decrement(ref busy);
                }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        internal static void Post(Action action)
        {
            Interlocked.Increment(ref busy);
            queue.Add(action);
        }

        internal static void Invoke(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim()) {
                Post(() => {
                    try {
                        action();
                    } catch (Exception e) {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null) {
                ExceptionDispatchInfo.Throw(error);
            }
        }

        internal static string Describe(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) {
                e = e.InnerException;
            }
            Console.Error.WriteLine(e);
            return e.GetType().Name + ": " + e.Message;
        }

        sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiThread.Post(() => d(state));
        }
    }
}
