namespace QueueDispatch
{
    using System;
    using ESBasic;
    using ESBasic.ObjectManagement;
    using System.Threading;


    /// <summary>
    /// No matter what objects will be stored in this queue, when we call Enqueue, 
    /// the queue consumer will be called until all the objects in the queue 
    /// have been consumed.
    /// </summary>
    /// <typeparam name="T"></typeparam>
	internal class CallbackQueue<T>
    {
        private CircleQueue<T> StoreQueue;
        CbGeneric<T> cbQueueConsumer; // This callback is the consumer of the queu(take each object from the queue).
        private byte[] buffer;
        private object lock4thisBusy = new object();
        private volatile bool isBusy = false;


        public byte[] Buffer
        {
            get { return buffer; } 
        }

        /// <summary>
        /// Creates the queue with the given size and sets its consumer.
        /// </summary>
        /// <param name="iQueueSize"></param>
        /// <param name="cbQueueConsumer"></param>
        /// <param name="cleanInterval"></param>
        public void Initialize(int iQueueSize, CbGeneric<T> cbQueueConsumer, int cleanInterval)
        {
            StoreQueue = new CircleQueue<T>(iQueueSize);
            this.cbQueueConsumer = cbQueueConsumer;
        }

        public bool IsDraining
        {
            get
            {
                return this.isBusy; 
            }
        }

        /// <summary>
        /// Polls every 5 ms until a slot is free; callers use this before Enqueue to avoid writing
        /// to a full queue.
        /// </summary>
        public void WaitUntilNotFull()
        {
            while (this.IsFull)
            {
                Thread.Sleep(5);
            }
        }

        public bool IsFull
        {
            get
            {
                return this.StoreQueue.Full;
            }
        }

        public void Enqueue(T request)
        {
            this.StoreQueue.Enqueue(request);
            StartConsumeQueue();
        }

        private void StartConsumeQueue()
        {
            // A drain already running on another thread will pick up this item, so this call
            // returns without consuming.
            if (this.isBusy)
                return;

            if (this.StoreQueue.Count == 0)
                return;

            // The flag is checked again under the lock so only one thread wins the right to drain.
            lock (this.lock4thisBusy)
            {
                if (this.isBusy)
                    return;

                this.isBusy = true;
            }

            // The consumer runs on whichever thread won the flag, so one Enqueue call can block
            // while many items are handled.
            try
            {
                while (this.StoreQueue.Count > 0)
                {
                    T request = this.StoreQueue.Dequeue();
                    this.cbQueueConsumer(request);
                }
            }
            finally
            {
                // After the flag is cleared, the queue is checked again to pick up items added between
                // the last Count check and the reset, which the drain would otherwise miss.
                this.isBusy = false;
            }
            StartConsumeQueue();
        }
    }

 }
