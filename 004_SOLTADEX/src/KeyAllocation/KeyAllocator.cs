using System;
using System.Collections.Generic;
using System.Reflection;
using ESBasic.Collections;
using ESBasic.Helpers;
using ErrorTexts;
using Localization;
using MessageEngine;

namespace KeyAllocation
{
    /// <summary>
    /// Keeps readable names for message IDs taken from the configured key ranges and registers
    /// their push keys.
    /// </summary>
    internal class KeyAllocator : IErrorTextProvider
    {
        private IDictionary<int, string> messageIDStrs;//<消息ID，消息ID字符串>字典
        private List<KeyRange> PacketLevelConfigList;
        private MessageCycleActor messageIDCreator;

        public KeyAllocator(IEnumerable<KeyRange> packetLevelConfigs, MessageCycleActor messageIDCreator)
        {
            this.messageIDStrs = new Dictionary<int, string>();
            this.PacketLevelConfigList = new List<KeyRange>();
            this.messageIDCreator = null;
            // Copies the given ranges so later changes to the caller's collection do not reach
            // this list.
            this.PacketLevelConfigList = new List<KeyRange>(packetLevelConfigs);
            this.messageIDCreator = messageIDCreator;
        }

        public List<KeyRange> KeyRanges
        {
            set
            {
                // A null assignment is stored as an empty list, so ValidateRanges never meets a
                // null list.
                PacketLevelConfigList = value == null ? new List<KeyRange>() : value;
            }
        }

        public MessageCycleActor KeyReleaser
        {
            set
            {
                this.messageIDCreator = value;
            }
        }

        public void ValidateRanges()
        {
            // Every pair of ranges is compared once, O(n²); the first overlap throws naming both
            // range types, and nothing is registered.
            for (int index = 0; index < PacketLevelConfigList.Count - 1; index++)
            {
                KeyRange configCurrent = PacketLevelConfigList[index];
                ESBasic.Collections.KeyScope currentScope = new ESBasic.Collections.KeyScope(configCurrent.StartKey, configCurrent.MaxKeyValue);
                for (int nextIndex = index + 1; nextIndex < PacketLevelConfigList.Count; nextIndex++)
                {
                    KeyRange configNext = PacketLevelConfigList[nextIndex];
                    bool isIntersect = currentScope.Intersect(new ESBasic.Collections.KeyScope(configNext.StartKey, configNext.MaxKeyValue));
                    if (isIntersect)
                    {
                        throw new Exception(string.Format(ResourceCipher.ReadEmbeddedString(25594), configCurrent.GetType(), configNext.GetType()));
                    }
                }
            }

            foreach (KeyRange config in this.PacketLevelConfigList)
            {
                Type configType = config.GetType();
                string typeName = TypeHelper.GetClassSimpleName(configType);
                PropertyInfo[] properties = configType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (PropertyInfo property in properties)
                {
                    // Only writable public int properties count as message IDs; one property name
                    // read from resources is skipped.
                    if (!property.CanWrite || property.PropertyType != typeof(int) || property.Name == ResourceCipher.ReadEmbeddedString(25574))
                    {
                        continue;
                    }

                    int messageID = (int)property.GetValue(config, null);
                    string messageName = string.Format(ResourceCipher.ReadEmbeddedString(25694), typeName, property.Name);
                    lock (this.messageIDStrs)
                    {
                        // Remove before Add lets a later range or property with the same ID
                        // replace the earlier name instead of throwing on the duplicate key.
                        this.messageIDStrs.Remove(messageID);
                        this.messageIDStrs.Add(messageID, messageName);
                    }
                }
            }

            // Without a key releaser, names are still registered but push keys are skipped.
            if (this.messageIDCreator == null)
            {
                return;
            }

            foreach (KeyRange config in this.PacketLevelConfigList)
            {
                foreach (int messageID in config.PushKeyList)
                {
                    this.messageIDCreator.AddKey(messageID);
                }
            }
        }

        #region 具体消息ID
        public string GetErrorText(int messageID)
        {
            string messageIDStr = null;
            // This read takes no lock, unlike the writes in ValidateRanges.
            bool contain = this.messageIDStrs.ContainsKey(messageID);
            if (contain)
            {
                messageIDStr = this.messageIDStrs[messageID];
            }
            else
            {
                // Unknown IDs fall back to the number itself, e.g. 1005 gives "1005".
                messageIDStr = messageID.ToString();  //默认为自身
            }
            return messageIDStr;
        }

        public void AddKeyName(int messageID, string messageName)
        {
            // The first name wins; unlike ValidateRanges, an existing entry is never replaced.
            if (!this.messageIDStrs.ContainsKey(messageID))
            {
                this.messageIDStrs.Add(messageID, messageName);
            }
        }
        #endregion
    }

}
