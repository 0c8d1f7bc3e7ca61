namespace SOLTADEX.Communication.Plus.Application.Contacts
{
    /// <summary>
    /// A message contract to broadcast information to a group.
    /// </summary>
    public class BroadcastContract
    {
        public BroadcastContract()
        {
        }

        public BroadcastContract(string groupID, int informationType, byte[] content, string tag, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy action)
        {
            this.GroupID = groupID;
            this.InformationType = informationType;
            this.Content = content;
            this.Tag = tag;
            this.ActionTypeOnChannelIsBusy = action;
        }

        /// <summary>
        /// The ID of the broadcaster.
        /// </summary>
        public string BroadcasterID { get; set; }

        /// <summary>
        /// Which group this broadcast message will be sent to.
        /// </summary>
        public string GroupID { get; set; }

        /// <summary>
        /// The user-defined information type.
        /// </summary>
        public int InformationType { get; set; }

        /// <summary>
        /// The content.
        /// </summary>
        public byte[] Content { get; set; }
        /// <summary>
        /// The sender's tag.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// What action will it take if the target channel is busy.
        /// </summary>
        public SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy ActionTypeOnChannelIsBusy { get; set; } = SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Jucdge;

        /// <summary>
        /// Discard on to-be rejudge message.
        /// </summary>
        public bool DiscardOnToBeRejudge { get; set; } = true;
    }
}
