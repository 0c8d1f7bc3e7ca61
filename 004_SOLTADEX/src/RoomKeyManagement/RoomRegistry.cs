/*
 * Keeps a list of KeyRange rooms and a map from message-type numbers to readable names.
 * RebuildKeys first throws if any two rooms have intersecting start-to-max key scopes. It then
 * names every writable public int property of each room, except the one whose name matches
 * resource code 25574, and stores that name under the property's current value. If a dispatcher is
 * set, it also registers every room's push keys with it. GetKeyName falls back to the number's own
 * text when no name is stored.
 */
using System;
using System.Collections.Generic;
using MessageRelay;
using System.Reflection;
using KeyAllocation;
using JLRYVgVyYFYxU9fse4Z;
using Resources;

namespace RoomKeyManagement
{
    class RoomRegistry : ConverterBase
    {
        private IDictionary<int, string> keyNames;
                private List<KeyRange> rooms;
        public void SetRooms(List<KeyRange> value)
        {
            // A null list becomes an empty one, so the loops in RebuildKeys run zero times instead
            // of throwing.
            rooms = value == null ? new List<KeyRange>() : value;
        }

        private MessageDispatcher sink;
        public void SetSink(MessageDispatcher value)
        {
            sink = value;
        }

                public RoomRegistry(IEnumerable<KeyRange> roomList, MessageDispatcher dispatcher)
        {
            keyNames = new Dictionary<int, string>();
            rooms = new List<KeyRange>();
            sink = null;

            // The rooms are copied into a new list, so later changes to the passed sequence do not
            // affect this registry.
            rooms = new List<KeyRange>(roomList);
            sink = dispatcher;
        }

                public void RebuildKeys()
        {
            for (int i = 0; i < rooms.Count; i++)
            {
                KeyRange room1 = rooms[i];
                ESBasic.Collections.KeyScope scope1 = new ESBasic.Collections.KeyScope(room1.StartKey, room1.MaxKeyValue);
                // Each pair is compared once, because j starts after i. Three rooms give the pairs
                // (0,1), (0,2) and (1,2).
                for (int j = i + 1; j < rooms.Count; j++)
                {
                    KeyRange room2 = rooms[j];
                    bool overlap = scope1.Intersect(new ESBasic.Collections.KeyScope(room2.StartKey, room2.MaxKeyValue));
                    if (!overlap)
                    {
                        continue;
                    }
                    throw new Exception(string.Format(ResourceStringDecoder.DecodeResourceString(25594), room1.GetType(), room2.GetType()));
                }
            }

            //添加Room类的名字.
            foreach (KeyRange room in rooms)
            {
                Type type = room.GetType();
                string className = ESBasic.Helpers.TypeHelper.GetClassSimpleName(type);
                PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (PropertyInfo pi in properties)
                {
                    // This is the same property filter BaseMessageTypeRoom.Initialize uses, so the
                    // values read here are the shifted codes when the room was initialized.
                    if (!pi.CanWrite || (pi.PropertyType != typeof(int)) || (pi.Name == ResourceStringDecoder.DecodeResourceString(25574)))
                    {
                        continue;
                    }

                    int messageType = (int)pi.GetValue(room, null);
                    string keyName = string.Format(ResourceStringDecoder.DecodeResourceString(25694), className, pi.Name);
                    lock (keyNames)
                    {
                        // Removing first lets a later property with the same value replace the
                        // earlier name instead of making Add throw. If two properties both hold
                        // 1005, the one read last keeps the name.
                        keyNames.Remove(messageType); 
                        keyNames.Add(messageType, keyName);
                    }
                }
            }

            // Without a dispatcher, names are still built but no push keys are registered.
            if (sink == null)
            {
                return;
            }
            foreach (KeyRange pushRoom in rooms)
            {
                foreach (int key in pushRoom.PushKeyList)
                {
                    sink.AddDispersiveKey(key);
                }
            }
        }

        
        public string GetKeyName(int key)
        {
            // An unknown key such as 42 comes back as "42".
            string name = key.ToString();

            if (keyNames.ContainsKey(key))
            {
                name = keyNames[key];
            }
            
            return name;
        }

        public void AddKeyName(int key, string name)
        {
            // Unlike RebuildKeys, this keeps an existing name and silently ignores the new one.
            if (keyNames.ContainsKey(key))
            {
                return;
            }
            keyNames.Add(key, name);
        }

    }
}
