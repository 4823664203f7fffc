// Stand-in for the phone's main (UI) thread and its message loop (Android's main Looper): see Phone.cs.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace PhoneHost
{
    /// <summary>
    /// The one main thread: runs posted work in order; awaits on it come back to it.
    /// </summary>
    sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public void Start()
        {
            thread.Start();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
            {
                // Unlike the base SynchronizationContext.Send, which lets the callback's exception
                // pass unchanged, this one rethrows it as the inner exception.
                throw new InvalidOperationException("The work sent to the main thread threw.", error);
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                    Phone.AfterWork();
                }
                catch (Exception e)
                {
                    // On Android such an exception closes the app; here it is recorded and the
                    // loop keeps running.
                    Phone.Crash(e);
                }
            }
        }
    }
}
