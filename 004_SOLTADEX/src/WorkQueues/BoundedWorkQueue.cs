using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ESBasic;

namespace WorkQueues
{
    /// <summary>
    /// Bounded queue worked off by its own background task. Items pushed out by the capacity limit
    /// are reported to the discarded handlers.
    /// </summary>
    internal class BoundedWorkQueue<T> where T : class
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
private CbGeneric<T> discardedHandler;
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void AddDiscardedHandler(ESBasic.CbGeneric<T> handler)
        {
            // Lock-free add: if another thread replaced the delegate between the read and the
            // exchange, retry with the newer value.
            CbGeneric<T> current = discardedHandler;
            ESBasic.CbGeneric<T> previous;
            do
            {
                previous = current;
                ESBasic.CbGeneric<T> combined = (ESBasic.CbGeneric<T>)System.Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<ESBasic.CbGeneric<T>>(ref discardedHandler, combined, previous);
            } while ((object)current != previous);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void RemoveDiscardedHandler(ESBasic.CbGeneric<T> handler)
        {
            // Same retry loop as the add, so concurrent removals are not lost.
            CbGeneric<T> current = discardedHandler;
            ESBasic.CbGeneric<T> previous;
            do
            {
                previous = current;
                ESBasic.CbGeneric<T> combined = (ESBasic.CbGeneric<T>)System.Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<ESBasic.CbGeneric<T>>(ref discardedHandler, combined, previous);
            } while ((object)current != previous);
        }

        private ESBasic.ObjectManagement.CircleQueue<T> queue;
        /// <summary>true to exit the cycle</summary>
        private bool stopped;
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public int GetCount()
        {
 return queue.Count;
}
        /// <summary>specifies the dequeue interval</summary>
        private int interval = 10;
        /// <summary>save and execute the desired function</summary>
        private System.Action<T> action;
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public bool GetRunning()
        {
 return running;
}
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
private bool running = true;
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetRunning(bool value)
        {
 running = value;
}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BoundedWorkQueue(System.Action<T> processAction, int capacity, int sleepInterval, bool isRunning)
        {
            stopped = false;
             interval = 10;
             running = true;
             action = processAction;
             interval = sleepInterval;
            queue = new ESBasic.ObjectManagement.CircleQueue<T>(capacity);
            // Subscribed before the loop starts, so no discard is missed.
            queue.ObjectBeDiscarded += new ESBasic.CbGeneric<T>(OnObjectDiscarded);
            SetRunning(isRunning);

            // Started from the constructor, so items may be processed before the caller's next
            // line runs. The loop ends only through Stop.
            System.Threading.Tasks.Task.Run(new System.Action(ProcessLoop));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnObjectDiscarded(T item)
        {
            // Copied to a local so a concurrent removal cannot null it between the check and the
            // call.
            var handler = discardedHandler;
            if (default(object) != handler)
                handler(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Enqueue(T item)
        {
            queue.Enqueue(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            queue.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
             // Set before clearing so the loop exits instead of waiting on an empty queue.
             stopped = true;
            queue.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessLoop()
        {
            while (true)
            {
                if (default(bool) != stopped)
                    break;
                if (GetRunning())
                    System.Threading.Thread.Sleep(interval);
                else
                {
                    // A null result means the queue is empty; the loop then sleeps interval
                    // milliseconds before polling again.
                    var item = queue.Dequeue();
                    if (null != item)
                        action(item);
                    else if (!stopped)
                        System.Threading.Thread.Sleep(interval);
                }
            }
        }
    }
}
