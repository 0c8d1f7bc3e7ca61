/*
 * Keeps a reference count for each device id and a list of the ids being counted. Increment and
 * Decrement change a count and drop an id once its count reaches zero. idList is rebuilt from the
 * dictionary keys whenever the set of ids can change. The other methods read this state, several
 * of them relative to curDeviceID.
 */
using System;
using System.Collections.Generic;
using ESBasic.ObjectManagement.Managers;
using System.Collections.Concurrent;
using ESBasic;

namespace ReferenceCounting 
{
    internal class ReferenceCounter
    {
        SafeDictionary<string/*设备Id*/, int/*引用计数*/> hashList = new SafeDictionary<string, int>();
        string curDeviceID;
        List<string> idList = new List<string>();      

        public List<string> GetKeys()
        {
            return idList;
        }

        public int GetCount()
        {
            return idList.Count;
        }

        /// <summary>
        /// Gives Count-1 when the current device is counted and Count otherwise; for example, three
        /// ids that include it give 2.
        /// </summary>
        public int FindKeyIndex()
        {
            return hashList.Contains(curDeviceID) ? idList.Count - 1 : idList.Count;
        }

        public string FindFirstOtherKey()
        {
            foreach (string id in idList)
            {
                if (curDeviceID != id)
                {
                    return id;
                }
            }

            return null;
        }

        public void Increment(string id)
        {
            int reference = hashList.Get(id);
            reference++;
            hashList.Add(id, reference);
            // Rebuilt here so that a newly added id appears in GetKeys and GetCount.
            idList = hashList.GetKeyList();
        }

        public void Decrement(string id)
        {
            int reference = hashList.Get(id);
            reference--;
            // Only a count that drops to zero removes the id; idList is not rebuilt otherwise,
            // because the set of ids has not changed.
            if (reference > 0)
            {
                hashList.Add(id, reference);
                return;
            }

            hashList.Remove(id);
            idList = hashList.GetKeyList();
        }

        public bool IsEmpty()
        {
            return hashList.Count == 0;
        }

        public void Clear()
        {
            hashList.Clear();
            idList = hashList.GetKeyList();
        }

        //当前管理设备
        public bool IsCurDeviceExist()
        {
            return hashList.Contains(curDeviceID);
        }

        public bool ContainsKey(string deviceID)
        {
            return hashList.Contains(deviceID);
        }
    }
}
