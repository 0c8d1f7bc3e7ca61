/*
 * Holds items in a fixed-size circular queue and hands each one to a callback. A thread that
 * enqueues while no dispatch is running becomes the dispatcher and drains the queue on its own
 * thread. Initialize must run before Enqueue or the queue is null.
 */
using System;
using ESBasic;
using ESBasic.ObjectManagement;

namespace ThreadedQueue
{
    /// <summary>
    /// 对需要排队处理的事务的管理器
    /// </summary>
    internal class BufferedReceiver<T>
    {

        private CircleQueue<T> qObject;    //队列集合   
        private CbGeneric<T> cb;       //进行数据转发的回调
        private Byte[] notBlock = new byte[0];
        //信号变量，等于true时进行数据转发
        private volatile bool handling;
        private object locker = new object();
        public byte[] Buffer
        {
            get { return notBlock; }
        }

        public void Initialize(int queueSize,CbGeneric<T> cb,int maxSize)
        {
            this.qObject = new CircleQueue<T>(queueSize);
            this.cb = cb;
        }

        public bool IsDispatching
        {
            get { return handling; }
        }

        public void WaitUntilNotFull()
        {
            while (this.qObject.Full)
            {
                // Polls every 5 ms rather than blocking on a signal.
                System.Threading.Thread.Sleep(5);
            }
        }

        /// <summary>
        /// queue object is full.
        /// </summary>
        public bool IsFull
        {
            get
            {
                return this.qObject.Full;
            }
        }

        /// <summary>
        /// Push object into queue, and handle all queued objects.
        /// </summary>
        /// <param name="o"></param>
        public void Enqueue(T o)
        {
            this.qObject.Enqueue(o);

            StartHandling();
        }

        private void StartHandling()
        {
            // Unlocked fast path; the flag is checked again under the lock so only one thread can
            // claim dispatching.
            if (this.handling || this.qObject.Count == 0)
            {
                return;
            }

            lock (this.locker)
            {
                if (this.handling)
                {
                    return;
                }

                this.handling = true; //set signal
            }
            
            try
            {
                while (this.qObject.Count > 0)
                {
                    T o = this.qObject.Dequeue(); //get data

                    // The callback runs on the enqueuing thread; if it throws, the finally block
                    // clears the flag and the exception propagates.
                    this.cb(o);
                }
            }
            finally
            {
                this.handling = false; //reset signal
            }
            // Picks up items queued by threads that returned early while the flag was still set.
            StartHandling();
        }
    }
}
