/*
 * Tracks which guests are attached to a whiteboard device session. Each name is recorded with the
 * local time it was added in a sorted table, and a cached key list is handed out by GetGuests.
 * AddGuest and RemoveGuest rebuild that list from the table after each change, which keeps the two
 * in step. Beyond guest tracking the session carries no data: IsStreaming reports false, posted
 * data is dropped, received data is null and every connection request succeeds. guestTable and
 * guestList must be created before any guest call or Close.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX;
using SOLTADEX.Passive.WhiteBoard;
using SOLTADEX.Passive.Video;
using SOLTADEX.Contracts;
using SOLTADEX.Passive;
using DeviceFramework;

namespace WhiteBoardGuests
{
    class GuestRegistry : IMultimediaDeviceSession, IDisposable
    {
        private ESBasic.Collections.SortedArray<string, DateTime> guestTable;
        private List<string> guestList;      
        private ESBasic.Loggers.IAgileLogger logger;
        

        public MultimediaDeviceType MultimediaDeviceType
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return MultimediaDeviceType.WhiteBoard; }
        }
        /// <summary>
        /// Open does not change this flag, so IsOpened reports whatever value it holds.
        /// </summary>
        private bool opened = false;
        #region IDevice 成员
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsOpened()
        {
            return this.opened;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsStreaming()
        {
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.Collections.Generic.List<string> GetGuests()
        {
            // Returns the field itself, so a caller holding it sees Close clear it in place. After
            // an add or remove, the field points to the list the table returns.
            return this.guestList;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddGuest(string a)
        {
            // The list is re-read right after, so GetGuests includes the new name.
            this.guestTable.AddSafely(a, DateTime.Now);
            this.guestList = this.guestTable.GetAllKeyList();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool HasGuest(string a)
        {
            // Looks in the table, not in the cached list.
            return this.guestTable.ContainsKey(a);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveGuest(string a)
        {
            // Re-reading the keys keeps GetGuests from still returning the removed name.
            this.guestTable.RemoveByKey(a);
            this.guestList = this.guestTable.GetAllKeyList();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void PostData(string a, int b, byte[] c)
        {

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public byte[] ReceiveData(string a, int b, byte[] c)
        {
            // No reply data is produced for any sender or input.
            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Open()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Close()
        {
            // Empties both the table and the current list object. The opened flag is not touched.
            this.guestTable.Clear();
            this.guestList.Clear();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ConnectResponseContract RequestConnection(string a)
        {
            // Accepts every requester without checking the name, reporting a .NET machine type.
            return new ConnectResponseContract()
            {
                Result = ConnectResult.Succeed,
                MachineType = MachineType.DotNET
            };
        }
        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Holds nothing to release. Close is what empties the guest state.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
           
        }

        #endregion

       
    }
}
