/*
 * Collects names into batches under one lock. AddName queues a name unless it is already queued or
 * in the batch last handed out. GetNames hands out the queue and makes it that batch, and Reset
 * empties both lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace App.Names
{
    class NameRegistry
    {
        List<string> pendingNames;
        List<string> currentNames;
        object syncLocker;

        public NameRegistry()
        {
            pendingNames = new List<string>();
            currentNames = new List<string>();
            syncLocker = new object();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddName(string name, string context)
        {
            lock (syncLocker)
            {
                if (pendingNames.Contains(name) || currentNames.Contains(name))
                {
                    return;
                }

                pendingNames.Add(name);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string[] GetNames()
        {
            lock (syncLocker)
            {
                string[] names = pendingNames.ToArray();
                // The handed-out list becomes the duplicate filter for AddName until the next
                // GetNames. For example, after GetNames returns [a], adding a is ignored, the next
                // GetNames returns [], and then a can be queued again.
                currentNames = pendingNames;
                pendingNames = new List<string>();
                return names;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Reset()
        {
            lock (syncLocker)
            {
                currentNames.Clear();
                pendingNames.Clear();
            }
        }
    }
}
