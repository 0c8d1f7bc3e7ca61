/*
 * Keeps reference items in a fixed ring of slots keyed by a growing ulong sequence number, with a
 * window that starts at m_min and spans data.Length sequences. Put places an item in the slot at
 * (sequence - m_fromBeginIndex) modulo the capacity and raises m_max. Dequeue clears the slot at
 * head and moves head and m_min forward together, so the scans treat head as the slot of m_min. A
 * null slot means that sequence has not arrived, and GetMissingForward and GetMissingBackward
 * return such sequences from the low or high end with a snapshot of the bounds.
 */
using System;
using System.Collections.Generic;

namespace Sequencing
{
    internal class SequenceBuffer<T> where T : class
    {
        private Object syncObject;//用于同步对对象的访问

        /// <summary>
        /// A slot holds null until its sequence is put and again after it is dequeued, which is why
        /// T must be a reference type.
        /// </summary>
        private T[] data; //存储数据的array
        private int head;    //队头
        private ulong m_min;   //下标最小值
        private ulong m_max;   //下标最大值
        private ulong m_fromBeginIndex;   //起始下标
        /// <summary>
        /// Dequeue sets this to the sequence number it is removing.
        /// </summary>
        private ulong m_flowIndex;  //流动下标（尾部）

        /// <summary>
        /// 当前最大下标
        /// </summary>
        /// <returns></returns>
        public ulong HighestSequence()
        {
            return m_max;
        }

        /// <summary>
        /// 环形缓冲区长度
        /// </summary>
        /// <returns></returns>
        public long Capacity()
        {
            return data.Length;
        }

        /// <summary>
        /// 当前最小下标
        /// </summary>
        /// <returns></returns>
        public ulong FirstSequence()
        {
            return m_min;
        }

        /// <summary>
        /// 当前长度
        /// </summary>
        /// <returns></returns>
        public uint CountOccupied()
        {
            // Gaps inside the window are null, so this counts stored items by scanning every slot
            // rather than using m_max - m_min + 1.
            uint currentLength = 0;
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] != null)
                {
                    currentLength++;
                }
            }
            return currentLength;
        }

        /// <summary>
        /// 写入下标为index的元素
        /// </summary>
        /// <param name="index">小于最大下标，大于等于最小下标</param>
        /// <param name="t">写入元素</param>
        public void Put(ulong index, T t)
        {
            lock (syncObject)
            {
                // Sequences below m_min were already dequeued and are dropped without error.
                if (index < m_min) { return; }

                // The window is m_min to m_min + Length - 1; with m_min 100 and Length 8, index
                // 107 fits and 108 throws.
                if (index - m_min >= (ulong)data.Length)
                {
                    var error = string.Format("{{ index: {0} }} is out of range {{ minIndex: {1}, maxIndex: {2} }}", index, m_min, data.Length);
                    throw new ArgumentOutOfRangeException(error);
                }

                // With m_fromBeginIndex 0 and Length 8, sequence 13 lands in slot 5.
                ulong p = (index - m_fromBeginIndex) % (ulong)data.Length;
                data[p] = t;
                // m_max only rises, so filling a gap below it leaves it unchanged.
                if (index > m_max)
                {
                    m_max = index;
                }
            }
        }


        /// <summary>
        /// 删除最早的元素
        /// </summary>
        public T Dequeue()
        {
            lock (syncObject)
            {
                // Clearing the slot lets it take sequence m_min + Length later; if m_min never
                // arrived this returns null but still advances.
                T t = data[head];
                data[head] = default;
                m_flowIndex = m_min;

                head = (head + 1) % data.Length;
                m_min++;
                return t;
            }
        }
        /// <summary>
        /// 返回最早的节点
        /// </summary>
        /// <returns></returns>
        public T Peek()
        {
            return data[head];
        }
        /// <summary>
        /// 根据下标查找特定节点
        /// </summary>
        /// <returns></returns>
        public T Get(ulong index)
        {
            // Inside the range the result can also be null when that sequence is missing.
            if (index > m_max || index < m_min)
            {
                return default;//可能为空，交由外部业务逻辑处理
            }
            
            ulong p = (index - m_fromBeginIndex) % (ulong)data.Length;
            return data[p];
        }

        /// <summary>
        /// 从__begin__开始查找为空的下标
        /// </summary>
        /// <param name="count">需要返回几个为空的下标</param>
        /// <param name="minIndex">[输出]当前最早的有效下标</param>
        /// <param name="maxIndex">[输出]当前最大的有效下标</param>
        /// <returns></returns>
        public List<ulong> GetMissingForward(int count, out ulong minIndex, out ulong maxIndex)
        {
            lock (syncObject)//监测一个对象的状态快照
            {
                List<ulong> emptyIndexsFromBegin = new List<ulong>();

                minIndex = m_min;
                maxIndex = m_max;

                //最小下标大于最大下标时，返回一个超出范围的下标
                if (minIndex > maxIndex)
                {
                    minIndex = maxIndex;
                    emptyIndexsFromBegin.Add(m_max + 1);
                    return emptyIndexsFromBegin;
                }

                int p = head;
                ulong s = m_min;
                // The scan includes m_max + 1, so with m_min 5, m_max 7, Length 8 and only 6
                // missing, count 10 yields 6 and 8.
                while (s <= (m_max + 1))
                {
                    if (data[p] == null)
                    {
                        emptyIndexsFromBegin.Add(s);
                        if (emptyIndexsFromBegin.Count >= count)
                        {
                            break;
                        }
                    }
                    p = (p + 1) % data.Length;
                    s++;
                }
                return emptyIndexsFromBegin;
            }
        }

        /// <summary>
        /// 从__end__开始查找为空的下标
        /// </summary>
        /// <param name="count">需要返回几个为空的下标</param>
        /// <param name="minIndex">[输出]当前最早的有效下标</param>
        /// <param name="maxIndex">[输出]当前最大的有效下标</param>
        /// <returns></returns>
        public List<ulong> GetMissingBackward(int count, out ulong minIndex, out ulong maxIndex)
        {
            lock (syncObject)
            {
                minIndex = m_min;
                maxIndex = m_max;

                List<ulong> emptyIndexsFromEnd = new List<ulong>();
                // No sequence at or above the base has been put yet, so there is nothing to scan.
                if (m_max < m_fromBeginIndex)
                {
                    return emptyIndexsFromEnd;
                }

                int p = ((int)((m_max - m_fromBeginIndex) % (ulong)data.Length));
                ulong s = m_max;
                while (s >= m_min)
                {
                    if (data[p] == null)
                    {
                        emptyIndexsFromEnd.Add(s);
                        if (emptyIndexsFromEnd.Count >= count)
                        {
                            break;
                        }
                    }
                    // Stops at sequence 0 so that s-- cannot wrap to ulong.MaxValue and keep the
                    // loop going when m_min is 0.
                    if (s == 0)
                    {
                        break;
                    }
                    // Adding Length before the modulo keeps p from going negative when stepping
                    // back from slot 0.
                    p = ((p - 1) + data.Length) % data.Length;
                    s--;
                }
                return emptyIndexsFromEnd;
            }
        }
    }
}
