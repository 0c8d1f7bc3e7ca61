using System;

using ESBasic.ObjectManagement;
using ESBasic.Loggers;
using ESBasic;

using System.Threading;
using System.Threading.Tasks;

namespace Messaging {
    /// <summary>
    /// 处理队列类
    /// </summary>
    internal class WorkQueue<T> where T:class
    {
        #region 变量

        private ESBasic.ObjectManagement.CircleQueue<T> queue;
        private bool stopped;//是否已经停止处理
        private int sleepTime;//处理线程的睡眠时间
        private Action<T> action;
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="action">Action&lt;T&gt;</param>
        /// <param name="capacity">处理队列的最大容量</param>
        /// <param name="sleepTime">处理队列线程睡眠时间</param>
        public WorkQueue(Action<T> action, int capacity, int sleepTime)
        {
            stopped = false;
            this.sleepTime = 10;
            this.action = action;
            this.sleepTime = sleepTime;
            queue = new ESBasic.ObjectManagement.CircleQueue<T>(capacity);
            // The loop runs on a pool thread from construction until Stop; it is never restarted.
            Task.Run(new System.Action(ProcessLoop));
        }

        /// <summary>
        /// 添加一个元素.超过容量，最早的元素将被移除.
        /// </summary>
        public void Push(T item)
        { 
            queue.Enqueue(item);
        }

        /// <summary>
        /// 清空队列中的所有元素
        /// </summary>
        public void ClearPending()
        {
            queue.Clear();
        }

        public void Stop() {
            // Flag first, so the loop ends after the current item; clearing then discards anything
            // still pending.
            stopped = true;
            queue.Clear();
        }

        private void ProcessLoop()
        {
            while (!stopped)
            {
                // A null item is treated as an empty queue, so the handler never receives null.
                T item = queue.Dequeue();
                if (item != null)
                {
                    action(item);
                }
                else if (!stopped)
                {
                    Thread.Sleep(sleepTime);
                }
            }
        }
    }
}
