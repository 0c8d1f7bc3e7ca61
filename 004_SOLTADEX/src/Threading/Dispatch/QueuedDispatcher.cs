using System;

namespace Threading.Dispatch
{
    /// <summary>
    /// 新数据进入时，自动丢弃开头的数据。
    /// 此队列支持多线程操作，但是get线程只能有一个，set线程支持多个。
    /// </summary>
    internal class QueuedDispatcher<T> where T : class
    {
        /// <summary>
        /// ProcessLoop is the only code here that dequeues.
        /// </summary>
        ESBasic.ObjectManagement.CircleQueue<T> queue;
        /// <summary>
        /// 当此值为true时，队列停止处理数据。它由Stop()方法设置。
        /// </summary>
        bool stopped = false;
        /// <summary>
        /// Milliseconds slept while paused or when nothing was dequeued.
        /// </summary>
        int interval = 10;
        System.Action<T> sendAction;//因为这个队列的get线程是可维护的，所以如果put的时候马上执行回调行不行，只能够异步调用。


        /// <summary>
        /// 丢弃数据时引发的事件。
        /// </summary>
        public event ESBasic.CbGeneric<T> Discarded;
        /// <summary>
        /// 队列中的有效元素数目。
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int Count()
        {
            return this.queue.Count;
        }
        /// <summary>
        /// 为true时，暂停处理队列中的数据。
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// 构造方法。
        /// </summary>
        /// <param name="sendFun">发送实际数据的方法。</param>
        /// <param name="capacity">队列容量。实际上是该值加1的容量。</param>
        /// <param name="interval">每两次处理数据的时间间隔。</param>
        /// <param name="createNewThread">Enabled属性的初始值。</param>
        public QueuedDispatcher(System.Action<T> sendFun, int capacity, int interval, bool createNewThread)
        {
            this.sendAction = sendFun;
            this.interval = interval;
            this.queue = new ESBasic.ObjectManagement.CircleQueue<T>(capacity);
            // Drops made by the circle queue surface through Discarded.
            this.queue.ObjectBeDiscarded += new ESBasic.CbGeneric<T>(this.OnObjectDiscarded);

            // True pauses sending; items still queue, and the oldest are dropped once full.
            this.Enabled = createNewThread;
            // Fields are set before the loop starts, so it never sees a null queue or sendAction.
            System.Threading.Tasks.Task.Run(new Action(this.ProcessLoop));//The task will automatically begin execution when created.
        }


        /// <summary>
        /// 被丢弃数据时，引发的回调。
        /// </summary>
        /// <param name="discardObj">被丢弃的对象。</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnObjectDiscarded(T discardObj)
        {
            // With no subscriber, dropped items vanish silently.
            this.Discarded?.Invoke(discardObj);
        }

        /// <summary>
        /// 将一块数据放入发送队列中。
        /// </summary>
        /// <param name="item">数据。</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Enqueue(T item)
        {
            this.queue.Enqueue(item);
        }


        /// <summary>
        /// 清空队列。
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClearPending()
        {
            this.queue.Clear();
        }


        /// <summary>
        /// 关闭队列。。
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Stop()
        {
            this.stopped = true;
            // The loop exits after its current send or sleep; items enqueued later are never sent.
            this.queue.Clear();
        }

        /// <summary>
        /// 循环执行。
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProcessLoop()
        {
            while (!this.stopped)
            {
                if (this.Enabled)
                {
                    System.Threading.Thread.Sleep(this.interval);
                    continue;
                }

                // Sends run one at a time on this task, so a slow sendAction delays later items;
                // an exception from it skips that item and the loop goes on.
                T item = this.queue.Dequeue();
                // A null result means nothing to send, so null items are never passed on.
                if (item != null)
                {
                    try
                    {
                        this.sendAction(item);
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (!this.stopped)
                {
                    System.Threading.Thread.Sleep(this.interval);
                }
            }
        }
    }
}
