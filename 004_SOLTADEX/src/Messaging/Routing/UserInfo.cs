/*
 * Routes incoming whiteboard traffic to the WorkLoader registered for each group ID. Broadcasts
 * arrive through a BroadcastHub event once SubscribeBroadcast has been called. Information
 * messages arrive through HandleInformation, which decodes a ResponseWorkContract to find the
 * target group. Messages with no matching board are dropped.
 */
using ESBasic;
using SOLTADEX.Paint;
using ESBasic.ObjectManagement.Managers;
using System.Runtime.CompilerServices;
using PaintSync;
using PropertySerialization;
using Abstractions;
using InformationHandling;

namespace Messaging.Routing{ 

    
    internal class UserInfo: IRequestHandler, IConnectionHost
    {	
	    /// <summary>
	    /// The only message type this receiver accepts, the server's answer to a whiteboard-work
	    /// request (the type the boards' WorkLoader takes as the full work); CanHandle and
	    /// HandleInformation both compare against it.
	    /// </summary>
	    private int TransferType = new SOLTADEX.Contracts.SOLTADEXInfoTypes().GetWhiteboardWork;

        /// <summary>
        /// Maps a group ID to its board; all routing reads from this map.
        /// </summary>
        private SafeDictionary<string, WorkLoader> domains = new SafeDictionary<string, WorkLoader>();
	




        #region ---------- Broadcast ----------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SubscribeBroadcast(BroadcastHub transferApp_Broadcast)
		{
            // Until this runs, no broadcast from the hub reaches any board.
            transferApp_Broadcast.BroadcastReceived += new CbGeneric<string, string, int, byte[]>(OnReceivedBroadcast);
		}
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnReceivedBroadcast(string pageID, string fromObjID, int type, byte[] content)
		{
            // Looks the board up by the sender's object ID, so that ID must match a registered
            // group ID for the broadcast to be delivered.
            WorkLoader domain = this.domains.Get(fromObjID);
			if(domain != null)
            {
                domain.HandleBroadcast(pageID, type, content);
            }
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddGroupHandler(string groupID, WorkLoader domain)
        {
            this.domains.Add(groupID, domain);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveGroupHandler(string groupID)
        {
            this.domains.Remove(groupID);
        }
	


        #region ---------- Information ----------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanHandle(int type)
        {
            return this.TransferType == type;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInformation(string fromParticipant, int type, byte[] content)
        {			
			if(type != this.TransferType)
			{
				return ;
			}

            // The payload is decoded only to read GroupID; the board still receives the original
            // bytes.
            ResponseWorkContract response = Serializer.GetInstance().Deserialize<ResponseWorkContract>(content, 0);
			if(response.GroupID == null)
			{
				// With no group named, the reply goes to the only board if exactly one is
				// registered; with none or several registered it is dropped.
				if(this.domains.Count == 1)
				{
					this.domains.GetAll()[0].HandleBroadcast(fromParticipant,type,content);
				}

				return;
			}

            WorkLoader domain = this.domains.Get(response.GroupID);
			if(domain != null)
			{
                domain.HandleBroadcast(fromParticipant, type, content);
			}			
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] HandleQuery(string fromParticipant, int type, byte[] content)
        {
            return null;
        }
        #endregion
    }
}
