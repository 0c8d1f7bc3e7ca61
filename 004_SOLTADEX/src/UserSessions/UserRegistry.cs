/*
 * Keeps a registry of users indexed two ways, by user id and by network endpoint. The two
 * dictionaries are kept in step, so each id entry has a matching endpoint entry pointing back to
 * it. Every public method takes the same monitor before touching either dictionary, so a reader
 * never sees one map updated without the other. AddUser and RemoveUser change both maps together.
 * Lookups return null rather than throwing when a key is absent, and the list-returning methods
 * hand back copies taken under the lock.
 */
namespace UserSessions
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using SOLTADEX.Communication.Basic.Server.UserManagement;
    internal sealed class UserRegistry
    {
        /// <summary>
        /// This single monitor is shared by every method, and both dictionaries are read and
        /// written only while it is held.
        /// </summary>
        private Object syncLock;
        private IDictionary<String, UserData> usersById;
        /// <summary>
        /// This reverse index maps an endpoint to a user id. GetUserByAddress resolves an endpoint
        /// through this map and then through usersById, so an entry here without its id entry would
        /// make that lookup throw.
        /// </summary>
        private IDictionary<IPEndPoint, String> userIdsByAddress;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddUser(UserData user)
        {
            // Enter with the lockTaken flag lets the finally block release the monitor only if it
            // was actually acquired.
            Object lockObject = syncLock;
            Boolean lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                // A duplicate id makes Add throw before either map changes.
                usersById.Add(user.UserID, user);
                try
                {
                    // If the endpoint is already registered, the id entry just added is removed
                    // before the exception is rethrown, so a failed add leaves both maps as they
                    // were.
                    userIdsByAddress.Add(user.Address, user.UserID);
                }
                catch
                {
                    usersById.Remove(user.UserID);
                    throw;
                }
            }

            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveUser(String userId)
        {
            Object lockObject = syncLock;
            Boolean lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                // An unknown id is a no-op rather than an error.
                if (usersById.ContainsKey(userId))
                {
                    UserData user = usersById[userId];
                    // A null record stored under the id is left in place, since its endpoint key
                    // cannot be read.
                    if (user != null)
                    {
                        usersById.Remove(userId);
                        // The endpoint key is taken from the stored record, so this removes the
                        // same entry AddUser put in.
                        userIdsByAddress.Remove(user.Address);
                    }
                }
            }

            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public String GetUserIdByAddress(IPEndPoint address)
        {
            Object lockObject = syncLock;
            Boolean lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                // Checking first returns null for an unknown endpoint instead of the
                // KeyNotFoundException the indexer would throw.
                if (!userIdsByAddress.ContainsKey(address))
                    return null;

                return userIdsByAddress[address];
            }

            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UserData GetUser(String userId)
        {
            Object lockObject = syncLock;
            Boolean lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                if (!usersById.ContainsKey(userId))
                    return null;

                return usersById[userId];
            }

            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UserData GetUserByAddress(IPEndPoint address)
        {
            Object lockObject = syncLock;
            Boolean lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                if (!userIdsByAddress.ContainsKey(address))
                    return null;

                // This is a two-step lookup, from endpoint to id and then from id to record. Both
                // steps run under one lock, so a concurrent RemoveUser cannot take effect between
                // them.
                return usersById[userIdsByAddress[address]];
            }

            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Boolean ContainsUser(String userId)
        {
            // This uses the same monitor as the Monitor.Enter blocks; the lock statement expands
            // to that same pattern.
            lock (syncLock)
            {
                return usersById.ContainsKey(userId);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Boolean ContainsAddress(IPEndPoint address)
        {
            lock (syncLock)
            {
                return userIdsByAddress.ContainsKey(address);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IPEndPoint GetAddress(String userId)
        {
            Object lockObject = syncLock;
            Boolean lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                if (!usersById.ContainsKey(userId))
                    return null;

                // Returns the endpoint held on the record itself rather than searching
                // userIdsByAddress.
                return usersById[userId].Address;
            }

            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Clear()
        {
            Object lockObject = syncLock;
            Boolean lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                // Both maps are cleared under one lock, so no reader sees one emptied and the
                // other not.
                usersById.Clear();
                userIdsByAddress.Clear();
            }

            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<String> GetUserIds()
        {
            lock (syncLock)
            {
                // A new list is built while the lock is held, so callers can iterate it freely.
                // Later adds and removes do not show in it.
                return new List<String>(usersById.Keys);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<UserData> GetUsers()
        {
            lock (syncLock)
            {
                // The list is new, but the records in it are the same objects held in the
                // registry.
                return new List<UserData>(usersById.Values);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Int32 UserCount()
        {
            lock (syncLock)
            {
                // Counts the id map only; while the maps are in step this equals the endpoint
                // count.
                return usersById.Count;
            }
        }
    }
}
