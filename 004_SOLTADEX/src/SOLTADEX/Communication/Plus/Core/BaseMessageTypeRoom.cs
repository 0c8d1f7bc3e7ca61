/*
 * Describes one block of message-type numbers. Subclasses declare writable public int properties
 * holding offsets. Initialize adds StartKey to each offset and records the largest result as
 * MaxKeyValue, and Contains tests against that inclusive range.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using KeyAllocation;
using Resources;

namespace SOLTADEX.Communication.Plus.Core
{
    //消息类型空间表
    public abstract class BaseMessageTypeRoom : KeyRange
    {
        //该类型的起始Key值
        private int startKey;
        public int StartKey
        {
            get { return startKey; }
        }

        protected BaseMessageTypeRoom()
        {
        }

        /// <summary>
        /// StartKey is given here and has no setter, so Initialize shifts the codes by it and never shifts
        /// StartKey itself (the property name Initialize skips is a hidden string).
        /// </summary>
        protected BaseMessageTypeRoom(int startKey)
        {
            this.startKey = startKey;
        }

        //该类型的终止Key值
        private int maxKeyValue;
        public int MaxKeyValue
        {
            get { return maxKeyValue; }
        }

        /// <summary>
        /// Each call adds startKey again, so calling it twice shifts the codes twice and moves
        /// MaxKeyValue.
        /// </summary>
        public virtual void Initialize()
        {
            Type type = this.GetType();
            // With no qualifying property the range stays a single value, start to start.
            maxKeyValue = startKey;
            PropertyInfo[] pies = type.GetProperties(BindingFlags.Instance | BindingFlags.Public); ;
            foreach (PropertyInfo pi in pies)
            {
                if (!pi.CanWrite || pi.PropertyType != typeof(int) || (pi.Name == ResourceStringDecoder.DecodeResourceString(25574)))
                {
                    continue;
                }

                int v = (int)pi.GetValue(this, null);
                // With startKey 1000, offsets 0, 1 and 5 become 1000, 1001 and 1005, and
                // maxKeyValue ends at 1005.
                int newKey = v + startKey;
                if (newKey > maxKeyValue)
                {
                    maxKeyValue = newKey;
                }
                pi.SetValue(this, newKey, null); //主要针对MessageTypeRoomDefine
            }
        }

        public virtual bool Contains(int messageType)
        {
            return (startKey <= messageType && messageType <= maxKeyValue);
        }

        public virtual IList<int> PushKeyList
        {
            // By default a room has no push keys; each read returns a new empty list.
            get { return new List<int>(); }
        }
    }
}
