/*
 * Keeps whiteboard works in sync between machines. Attach stores the dependencies and subscribes
 * to the broadcaster. Each incoming broadcast whose type is in the configured set is decoded and
 * passed to the matching callback on the work for that group. Separately, HandleInformation
 * answers another machine's request for a whole work by serializing it and sending it back over
 * UDP. Attach must run before any broadcast or request arrives, because every field stays unset
 * until then.
 */
#region

using System;
using System.Threading.Tasks;
using SOLTADEX.Paint;
using PropertySerialization;

#endregion

namespace PaintCollaboration
{
    /// <summary>
    ///     Handle The messages send to the work. 
    /// </summary>
    internal class PaintMessageHandler : IMeetingServer, IConnectionHost
    {

        #region construct out
        /// <summary>
        /// Copies all five dependencies into fields, then subscribes to the broadcaster. The
        /// handler reads those fields, so they are assigned before the subscription.
        /// </summary>
        public void Attach(int port, WBBroadcastTypes types, WorkSyncBase worksMgr, Broadcaster libcore, IMessageProcessor psend)
        {
            _port = port;
            _lstMsgTypes = types;
            _worksMgr = worksMgr;
            _libcore = libcore;
            _sendMsg = psend;

            // From here on, every broadcast the broadcaster raises reaches
            // instaceLibCore_BroadcastReceived, including ones that are not whiteboard traffic.
            // The handler filters those out itself.
            _libcore.BroadcastReceived += new ESBasic.CbGeneric<string, string, int, byte[]> (instaceLibCore_BroadcastReceived);

        }

        /// <summary>
        ///     Applies a received whiteboard broadcast to the work of its group.
        /// </summary>
        /// <param name="sender">
        ///     The source of the message.
        /// </param>
        /// <param name="groupID">
        ///     The group whose work the message belongs to.
        /// </param>
        /// <param name="port">
        ///     The broadcast type of the message.
        /// </param>
        /// <param name="buffer">
        ///    The message content.
        /// </param>
        private void instaceLibCore_BroadcastReceived(string sender, string groupID, int port, byte[] buffer)
        {
            // Here "port" is the broadcast type, not a network port. Types outside the whiteboard
            // set are ignored, so other traffic on the same broadcaster passes through untouched.
            bool isWBMSG = _lstMsgTypes.Contains(port);

            if (!isWBMSG)
            {
                return;
            }

            // A broadcast for a group with no local work is dropped before its payload is
            // deserialized.
            IWork work = _worksMgr.GetWork(groupID);

            if (work == null)
            {
                return;
            }

            // What follows is a chain of type checks in which the first match wins and returns.
            // Each branch deserializes its own contract type from offset 0 of the buffer, so the
            // sender must have used the contract that matches the type.
            if (port == _lstMsgTypes.ClearPage)
            {
                ClearPageContract contract = Serializer.GetInstance().Deserialize<ClearPageContract>(buffer, 0);

                work.OnPageCleared(contract.PageID);
                
                return;
            }

            if (port == _lstMsgTypes.Rotate)
            {
                RotateContract contract = Serializer.GetInstance().Deserialize<RotateContract>(buffer, 0);

                work.OnViewRotated(contract.PageID, contract.ViewID, contract.RotateAngle);
                return;
            }

            if(port == _lstMsgTypes.ChangeLineWidth)
            {
                ChangeLineWidthContract contract = Serializer.GetInstance().Deserialize<ChangeLineWidthContract>(buffer, 0);

                work.OnLineWidthChanged(contract.PageID, contract.ViewID, contract.LineWidth);
                return;
            }

            if(port == _lstMsgTypes.ChangeLineDash)
            {
                ChangeLineDashContract contract = Serializer.GetInstance().Deserialize<ChangeLineDashContract>(buffer, 0);

                work.OnLineDashChanged(contract.PageID, contract.ViewID , contract.IsDash);
                return;
            }

            if (port == _lstMsgTypes.ChangeContent)
            {
                ChangeContentContract contract = Serializer.GetInstance().Deserialize<ChangeContentContract>(buffer, 0);

                work.OnContentChanged(contract.PageID, contract.ViewID, contract.Content);
                return;
            }

            if(port == _lstMsgTypes.ChangeTextFont)
            {
                ChangeFontContract contract = Serializer.GetInstance().Deserialize<ChangeFontContract>(buffer, 0);

                work.OnTextFontChanged(contract.PageID, contract.ViewID, contract.Font);
                return;
            }

            if (port == _lstMsgTypes.ChangeLineColor)
            {
                ChangeColorContract contract = Serializer.GetInstance().Deserialize<ChangeColorContract>(buffer, 0);

                work.OnLineColorChanged(contract.PageID, contract.ViewID, contract.Color);
                return;
            }

            // Filled colour reuses ChangeColorContract, the same contract as line colour. Only the
            // broadcast type decides whether OnLineColorChanged or OnFilledColorChanged is called.
            if (port == _lstMsgTypes.ChangeFilledColor)
            {
                ChangeColorContract contract = Serializer.GetInstance().Deserialize<ChangeColorContract>(buffer, 0);

                work.OnFilledColorChanged(contract.PageID, contract.ViewID, contract.Color);
                return;
            }

            if(port == _lstMsgTypes.CurrentPageIndexChanged)
            {
                CurrentPageIndexChangedContract contract = Serializer.GetInstance().Deserialize<CurrentPageIndexChangedContract>(buffer, 0);

                work.OnCurrentPageIndexChanged(contract.PageIndex);
                return;
            }

            // add a view
            if (port == _lstMsgTypes.AddView)
            {
                AddViewContract contract = Serializer.GetInstance().Deserialize<AddViewContract>(buffer, 0);

                work.OnViewAdded(contract.PageID, contract.View);
                return;
            }

            if (port == _lstMsgTypes.RemoveView)
            {
                // Removing a view only needs the page and view IDs, so it reads the plain
                // BasicViewContract.
                BasicViewContract contract = Serializer.GetInstance().Deserialize<BasicViewContract>(buffer, 0);

                work.OnViewRemoved(contract.PageID, contract.ViewID);
                return;
            }


            if(port == _lstMsgTypes.MoveViews)
            {
                MoveViewsContract contract = Serializer.GetInstance().Deserialize<MoveViewsContract>(buffer, 0);
                // The single DeltX/DeltY offset is applied to every view in contract.Views, so a
                // group of views moves together.
                work.OnViewsMoved(contract.PageID, contract.Views, contract.DeltX, contract.DeltY);
                return;
            }
           
            if (port == _lstMsgTypes.ResizeView)
            {
                ResizeViewContract contract = Serializer.GetInstance().Deserialize<ResizeViewContract>(buffer, 0);
                // A resize carries the resize action and an end point, not a new size. The work
                // derives the new size from these.
                work.OnViewResized(contract.PageID, contract.Action, contract.EndPt);
                return;
            }

            // Clearing the whole work carries no payload, so the buffer is never read in this
            // branch.
            if (port == _lstMsgTypes.ClearWork)
            {
                work.OnWorkCleared();
                return;
            }

            // ViewContracts who will change the level information(z-index)
            if(port == _lstMsgTypes.TopMost)
            {
                // The four level branches, TopMost, BottomMost, TopMove and BottomMove, all decode
                // ChangeLevelContract. They differ only in which z-order callback they call.
                ChangeLevelContract contract = Serializer.GetInstance().Deserialize<ChangeLevelContract>(buffer, 0);
                work.OnViewTopMost(contract.PageID, contract.ViewID);
                return;
            }
            if (port == _lstMsgTypes.BottomMost)
            {
                ChangeLevelContract contract = Serializer.GetInstance().Deserialize<ChangeLevelContract>(buffer, 0);
                work.OnViewBotMost(contract.PageID, contract.ViewID);
                return;
            }
            if (port == _lstMsgTypes.TopMove)
            {
                ChangeLevelContract contract = Serializer.GetInstance().Deserialize<ChangeLevelContract>(buffer, 0);
                work.OnViewTopStep(contract.PageID, contract.ViewID);
                return;
            }
            if (port == _lstMsgTypes.BottomMove)
            {
                ChangeLevelContract contract = Serializer.GetInstance().Deserialize<ChangeLevelContract>(buffer, 0);
                work.OnViewBotStep(contract.PageID, contract.ViewID);
                return;
            }

            //PictureView comman operations
            if (port == _lstMsgTypes.PictureViewSetAsBackImage)
            {
                // Setting a picture as the background reuses BasicViewContract because only the
                // page and view IDs are needed.
                BasicViewContract contract = Serializer.GetInstance().Deserialize<BasicViewContract>(buffer, 0);
                work.OnPictureViewSetAsBackImage(contract.PageID, contract.ViewID);
                return;
            }

            if (port == _lstMsgTypes.RemovePage)
            {
                RemovePageContract contract = Serializer.GetInstance().Deserialize<RemovePageContract>(buffer, 0);
                work.OnPageRemoved(contract.PageID);
                return;
            }

            if (port == _lstMsgTypes.AddPage)
            {
                AddPageContract contract = Serializer.GetInstance().Deserialize<AddPageContract>(buffer, 0);
                work.OnPageAdded(contract.Page);
                return;
            }

            if (port == _lstMsgTypes.TagChanged)
            {
                // A type that is in the set but matches none of these branches falls off the end
                // of the method, and nothing happens.
                TagChangedContract contract = Serializer.GetInstance().Deserialize<TagChangedContract>(buffer, 0);
                work.OnTagChanged(contract.TagType, contract.Tag);
                return;
            }
        }


        /// <summary>
        /// Makes the same UDP send as the inline path in HandleInformation. It exists so that path
        /// can run the send as a Task.Run work item.
        /// </summary>
        private void SendWorkResponse(string ip, byte[] buffer)
        {
            _sendMsg.SendMsgByUDP(ip, _port, buffer, 2048);
        }

        #region implement IReceiveMsgByServer

        /// <summary>
        /// Matches against the network port given to Attach, not against the broadcast types used
        /// by the broadcast handler.
        /// </summary>
        public bool CanHandle(int iPort)
        {
            return iPort == _port;
        }

        /// <summary>
        /// Handle the work requests from the other machines.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="iPort"></param>
        /// <param name="recvBytes"></param>
        public void HandleInformation(string sender, int iPort, byte[] recvBytes)
        {
            // Repeats the CanHandle check, so a request for any other port is ignored even if it
            // is routed here.
            if (iPort != _port) return;

            RequestWorkContract contract = Serializer.GetInstance().Deserialize<RequestWorkContract>(recvBytes, 0);

            // The result of GetWork is placed into the response without a null check, so a request
            // for an unknown group still gets a response.
            Work work =  _worksMgr.GetWork(contract.GroupID);

            ResponseWorkContract response = new ResponseWorkContract(contract.GroupID, work);
            byte[] buffer = Serializer.GetInstance().Serialize<ResponseWorkContract>(response);

            // Responses of 2048 bytes or less are sent on the calling thread. Larger ones are
            // handed to a background task so this method returns without waiting. For example, a
            // 1500-byte response goes out inline, while a 6000-byte one goes through
            // SendWorkResponse on the thread pool. Both paths pass 2048 as the last argument.
            if (buffer.Length <= 2048)
            {
                _sendMsg.SendMsgByUDP(sender, _port, buffer, 2048);
            }
            else
            {
                Task.Run(() => SendWorkResponse(sender, buffer));
            }
        }

        /// <summary>
        /// Queries are not answered. This always returns null, whatever the sender, port or
        /// payload.
        /// </summary>
        public byte[] HandleQuery(string sender, int iPort, byte[] recvBytes)
        {
            return null;
        }

        #endregion
        #endregion

        #region Member Variable in construct.
        /// <summary>
        /// Every field here is assigned only in Attach and holds its default value until Attach is
        /// called.
        /// </summary>
        private Broadcaster _libcore;
        private WBBroadcastTypes _lstMsgTypes;
        private int _port;
        private WorkSyncBase _worksMgr;
        private IMessageProcessor _sendMsg;

        #endregion
    }

}
