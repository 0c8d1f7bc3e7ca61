/*
 * Tracks which connection IDs have joined the whiteboard, storing each one's join time in a
 * SortedArray keyed by connection ID and keeping a key list for GetGuests. AddGuest and
 * RemoveGuest change the store and then rebuild the list from its keys; Close empties both. Data
 * handling, Open and Dispose do nothing, and RequestConnection accepts every request.
 */
using ESBasic.Collections;
using ESBasic.Loggers;
using System;
using System.Collections.Generic;

namespace WhiteBoardGuests
{
	internal class WhiteBoardController : DeviceFramework.IMultimediaDeviceSession, IDisposable
    {
        private SortedArray<string, DateTime> guestJoinTimes;         //string：发言者连接ID,DateTime:发言者被加入的时间。
        /// <summary>
        /// Rebuilt from the keys of guestJoinTimes after each add or remove; only Close edits it in
        /// place.
        /// </summary>
        private List<String> guestIDList;
        private IAgileLogger logger;
        private bool isWhiteBoardSwitchedOn = false;

        public WhiteBoardController(IAgileLogger logger)
        {
            this.guestJoinTimes = new SortedArray<string, DateTime>();
            this.guestIDList = new List<String>();
            this.logger = logger;
        }

        public SOLTADEX.MultimediaDeviceType MultimediaDeviceType
        {
            get { return SOLTADEX.MultimediaDeviceType.WhiteBoard; }
        }


        #region 实现接口

        public bool IsOpened()
        {
            return this.isWhiteBoardSwitchedOn;
        }
        /// <summary>
        /// Always false, even while the whiteboard is switched on; IsOpened reports that state.
        /// </summary>
        public bool IsStreaming()
        {
            return false;
        }

		/// <summary>
		/// Returns the stored list object itself. Close empties this same object, while
		/// AddGuest and RemoveGuest replace it with a new one.
		/// </summary>
		public List<String> GetGuests()
		{
            return this.guestIDList;
		}

        public void AddGuest(String connID)
        {
            // The join time is local DateTime.Now at the moment of the call.
            this.guestJoinTimes.AddSafely(connID, DateTime.Now);
            // A list obtained earlier from GetGuests keeps its old contents after this, since the
            // field now points to a new list.
            this.guestIDList = this.guestJoinTimes.GetAllKeyList();
        }

        public bool HasGuest(String connID)
        {
            // Answers from the join-time store, which holds the same keys as guestIDList.
            return this.guestJoinTimes.ContainsKey(connID);
        }

        public void RemoveGuest(String connID)
        {
            this.guestJoinTimes.RemoveByKey(connID);
            this.guestIDList = this.guestJoinTimes.GetAllKeyList();
        }

        public void HandleData(string ownerConnID, int methodIndex, byte[] data)
		{
		}

        #endregion
        public byte[] ReceiveData(string ownerConnID, int methodIndex, byte[] data)
		{
            // No reply payload is produced for any owner or method index.
            return null;
        }

        public void Open()
        {
        }

        public void Close()
        {
            this.guestJoinTimes.Clear();
            this.guestIDList.Clear();
        }

        public SOLTADEX.Contracts.ConnectResponseContract RequestConnection(string operatorName)
        {
            // operatorName is not checked; every caller gets Succeed with the DotNET machine type.
            return new SOLTADEX.Contracts.ConnectResponseContract { Result = SOLTADEX.Passive.ConnectResult.Succeed, MachineType = SOLTADEX.Passive.Video.MachineType.DotNET };
        }


        public void Dispose()
        {
           
        }
    }
}
