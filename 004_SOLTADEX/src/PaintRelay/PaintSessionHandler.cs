/*
 * Relays shared paint edits between peers. Broadcasts arrive through the Broadcaster event and are
 * filtered by the accepted type set. The sender's work is then looked up, the payload is
 * deserialized into the contract matching its type, and the matching work method is called.
 * Separately, direct information requests on one protocol number are answered by serializing the
 * work for a requested group and sending it back as a blob. Init must be called first because it
 * sets every field and attaches the broadcast handler.
 */
using System;
using System.Threading.Tasks;
using ESBasic;
using PropertySerialization;
using SOLTADEX.Paint;
using Broadcasting;
using Messaging;
using BroadCast = SOLTADEX.Paint.WBBroadcastTypes;

namespace PaintRelay
{
    /// <summary>
    /// Serves two roles: it answers requests as a request handler and receives information as a
    /// connection host, with both roles keyed on the same protocol number.
    /// </summary>
    class PaintSessionHandler : Abstractions.IRequestHandler, InformationHandling.IConnectionHost
    {
        /// <summary>
        /// Holds both the set of broadcast type codes this handler accepts and the named codes the
        /// dispatch chain compares against.
        /// </summary>
        BroadCast broadcastTypes;
        /// <summary>
        /// The one information type this handler answers, which is also the type stamped on every
        /// response it sends.
        /// </summary>
        int protocol;

        /// <summary>
        /// Looks up works by sender ID for broadcasts and by group ID for requests.
        /// </summary>
        PaintHostBase resolver;

        /// <summary>
        /// Source of incoming broadcasts, subscribed to in Init.
        /// </summary>
        Broadcaster wbClient2;
        /// <summary>
        /// Channel used to send serialized work responses back to a requesting peer.
        /// </summary>
        IInformationService wbClient;
        /// <summary>
        /// Stores the collaborators in the order given and then subscribes, so the handler never
        /// runs before broadcastTypes and resolver are set.
        /// </summary>
        public void Init(int argument1, BroadCast argument2, PaintHostBase argument3, Broadcaster argument4, IInformationService argument5)
        {
            protocol = argument1;
            broadcastTypes = argument2;
            resolver = argument3;
            wbClient2 = argument4;
            wbClient = argument5;

            wbClient2.BroadcastReceived += OnBroadcastReceived;
        }
        private void OnBroadcastReceived(string peerIP, string senderID, int dataType, byte[] data)
        {
            try
            {
                // Filtering first means a type outside the set costs no lookup and no
                // deserialization.
                if (!broadcastTypes.Contains(dataType))
                {
                    return;
                }

                // The work is found by the sender's ID, so an edit only reaches the work
                // registered for that sender.
                IWork work = resolver.GetWork(senderID);

                if (work == null)
                {
                    return;//work没有建立的时候，不会处理任何其他消息
                }

                //一般的消息处理
                if (dataType == broadcastTypes.ChangeContent)
                {
                    ChangeContentContract contract = Serializer.GetInstance().Deserialize<ChangeContentContract>(data, 0);
                    work.OnContentChanged(contract.PageID, contract.ViewID, contract.Content);
                }
                else if (dataType == broadcastTypes.ChangeTextFont)
                {
                    ChangeFontContract contract = Serializer.GetInstance().Deserialize<ChangeFontContract>(data, 0);
                    work.OnTextFontChanged(contract.PageID, contract.ViewID, contract.Font);
                }
                else if (dataType == broadcastTypes.MoveViews)
                {
                    MoveViewsContract contract = Serializer.GetInstance().Deserialize<MoveViewsContract>(data, 0);
                    work.OnViewsMoved(contract.PageID, contract.Views, contract.DeltX, contract.DeltY);
                }
                else if (dataType == broadcastTypes.ResizeView)
                {
                    ResizeViewContract contract = Serializer.GetInstance().Deserialize<ResizeViewContract>(data, 0);
                    work.OnViewResized(contract.PageID, contract.Action, contract.EndPt);
                }
                else if (dataType == broadcastTypes.TopMost)
                {
                    // The four level branches (TopMost, TopMove, BottomMost, BottomMove) all read
                    // a ChangeLevelContract and differ only in which work method they call.
                    ChangeLevelContract contract = Serializer.GetInstance().Deserialize<ChangeLevelContract>(data, 0);
                    work.OnViewTopMost(contract.PageID, contract.ViewID);
                }
                else if (dataType == broadcastTypes.TopMove)
                {
                    ChangeLevelContract contract = Serializer.GetInstance().Deserialize<ChangeLevelContract>(data, 0);
                    work.OnViewTopStep(contract.PageID, contract.ViewID);
                }
                else if (dataType == broadcastTypes.BottomMost)
                {
                    ChangeLevelContract contract = Serializer.GetInstance().Deserialize<ChangeLevelContract>(data, 0);
                    work.OnViewBotMost(contract.PageID, contract.ViewID);
                }
                else if (dataType == broadcastTypes.BottomMove)
                {
                    ChangeLevelContract contract = Serializer.GetInstance().Deserialize<ChangeLevelContract>(data, 0);
                    work.OnViewBotStep(contract.PageID, contract.ViewID);
                }
                else if (dataType == broadcastTypes.Rotate)
                {
                    RotateContract contract = Serializer.GetInstance().Deserialize<RotateContract>(data, 0);
                    work.OnViewRotated(contract.PageID, contract.ViewID, contract.RotateAngle);
                }
                else if (dataType == broadcastTypes.PictureViewSetAsBackImage)
                {
                    // PictureViewSetAsBackImage and RemoveView both carry only a page and view ID,
                    // so they share BasicViewContract.
                    BasicViewContract contract = Serializer.GetInstance().Deserialize<BasicViewContract>(data, 0);
                    work.OnPictureViewSetAsBackImage(contract.PageID, contract.ViewID);
                }
                else if (dataType == broadcastTypes.ChangeLineWidth)
                {
                    ChangeLineWidthContract contract = Serializer.GetInstance().Deserialize<ChangeLineWidthContract>(data, 0);
                    work.OnLineWidthChanged(contract.PageID, contract.ViewID, contract.LineWidth);
                }
                else if (dataType == broadcastTypes.ChangeLineDash)
                {
                    ChangeLineDashContract contract = Serializer.GetInstance().Deserialize<ChangeLineDashContract>(data, 0);
                    work.OnLineDashChanged(contract.PageID, contract.ViewID, contract.IsDash);
                }
                else if (dataType == broadcastTypes.ChangeLineColor)
                {
                    // Line and fill colour share ChangeColorContract, and the type code alone
                    // decides which work method receives the colour.
                    ChangeColorContract contract = Serializer.GetInstance().Deserialize<ChangeColorContract>(data, 0);
                    work.OnLineColorChanged(contract.PageID, contract.ViewID, contract.Color);
                }
                else if (dataType == broadcastTypes.ChangeFilledColor)
                {
                    ChangeColorContract contract = Serializer.GetInstance().Deserialize<ChangeColorContract>(data, 0);
                    work.OnFilledColorChanged(contract.PageID, contract.ViewID, contract.Color);
                }
                else if (dataType == broadcastTypes.AddView)
                {
                    AddViewContract contract = Serializer.GetInstance().Deserialize<AddViewContract>(data, 0);
                    work.OnViewAdded(contract.PageID, contract.View);
                }
                else if (dataType == broadcastTypes.RemoveView)
                {
                    BasicViewContract contract = Serializer.GetInstance().Deserialize<BasicViewContract>(data, 0);
                    work.OnViewRemoved(contract.PageID, contract.ViewID);
                }
                else if (dataType == broadcastTypes.AddPage)
                {
                    AddPageContract contract = Serializer.GetInstance().Deserialize<AddPageContract>(data, 0);
                    work.OnPageAdded(contract.Page);
                }
                else if (dataType == broadcastTypes.RemovePage)
                {
                    RemovePageContract contract = Serializer.GetInstance().Deserialize<RemovePageContract>(data, 0);
                    work.OnPageRemoved(contract.PageID);
                }
                else if (dataType == broadcastTypes.ClearPage)
                {
                    ClearPageContract contract = Serializer.GetInstance().Deserialize<ClearPageContract>(data, 0);
                    work.OnPageCleared(contract.PageID);
                }
                else if (dataType == broadcastTypes.ClearWork)
                {
                    // ClearWork reads nothing from data, so its payload may be empty.
                    work.OnWorkCleared();
                }
                else if (dataType == broadcastTypes.CurrentPageIndexChanged)
                {
                    CurrentPageIndexChangedContract contract = Serializer.GetInstance().Deserialize<CurrentPageIndexChangedContract>(data, 0);
                    work.OnCurrentPageIndexChanged(contract.PageIndex);
                }
                else if (dataType == broadcastTypes.TagChanged)
                {
                    TagChangedContract contract = Serializer.GetInstance().Deserialize<TagChangedContract>(data, 0);
                    work.OnTagChanged(contract.TagType, contract.Tag);
                }
            }
            catch (Exception)
            {
                // Exceptions from deserialization or from a work method reach whoever raised
                // BroadcastReceived unchanged.
                throw;
            }
        }
        /// <summary>
        /// Takes part in routing: true only when the given number equals the protocol stored by
        /// Init.
        /// </summary>
        public bool CanHandle(int protocol)
        {
            return protocol == this.protocol;
        }

        public void HandleInformation(string peerIP, int dataType, byte[] data)
        {
            // Checked again here, so a call that bypassed CanHandle still ignores other types.
            if (dataType != this.protocol)
            {
                return;
            }

            // The request supplies only a GroupID, and that ID is both the resolver key and the
            // first value echoed in the response.
            RequestWorkContract contract = Serializer.GetInstance().Deserialize<RequestWorkContract>(data, 0);
            Work work = resolver.GetWork(contract.GroupID);
            byte[] buffer = Serializer.GetInstance().Serialize<ResponseWorkContract>(new ResponseWorkContract(contract.GroupID, work));

            // Small responses are sent on the calling thread, while larger ones are handed to the
            // thread pool. For example, a 1500-byte buffer is sent inline and a 5000-byte buffer
            // is sent by a background task. Both paths pass the same 2048 to SendBlob.
            if (buffer.Length <= 2048)
            {
                wbClient.SendBlob(peerIP, this.protocol, buffer, 2048);
            }
            else 
            {
                // The task is not awaited, so HandleInformation returns before a large response
                // has finished sending. The lambda captures the already serialized buffer, so the
                // bytes sent are those built above.
                Task.Run(() => SendBroadcast(peerIP, buffer));
            }
        }
        /// <summary>
        /// Sends the whole buffer to the single destination peer on the protocol type, using the
        /// same SendBlob call as the inline path.
        /// </summary>
        void SendBroadcast(string destIP, byte[] buffer)
        {
            wbClient.SendBlob(destIP, this.protocol, buffer, 2048);
        }

        public byte[] HandleQuery(string peerIP, int protocol, byte[] data)
        {
            // Every query gets null, whatever its protocol or data.
            return null;
        }
    }
}
