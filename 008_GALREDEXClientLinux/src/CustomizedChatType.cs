namespace GALREDEX.ClientLinux
{
    /// <summary>
    /// The types of the customised messages the client and the server's room handler exchange
    /// (the server's own numbers are GALREDEX.LinuxCore.InformationTypes).
    /// </summary>
    public enum CustomizedChatType
    {
        /// <summary>
        /// A text message, relayed to the others in the room.
        /// </summary>
        TextMsg = 0,

        /// <summary>
        /// Desktop sharing started or stopped (one bool byte); relayed with the sharer in the tag.
        /// </summary>
        RequestDesktop = 1,

        /// <summary>
        /// The moderator's whiteboard opened or closed (one bool byte).
        /// </summary>
        RequestWhiteBoard = 2,

        /// <summary>
        /// A remote-control command for the sharer of a desktop.
        /// </summary>
        ControlDesktop = 52,

        /// <summary>
        /// Asks for the room's GroupExtension; the answer carries it as JSON.
        /// </summary>
        RequestGroupExtension = 101,

        /// <summary>
        /// The sender's camera changed; relayed with the sender in the tag.
        /// </summary>
        CameraIndexChanged = 102
    }
}
