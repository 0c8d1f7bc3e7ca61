/*
 * Named integer codes, numbered 0 through 14 with no gaps or repeats.
 */
namespace Telrorix.Demos.VideoChat.Core.NetCore
{
    public static class InformationTypes
    {
        /// <summary>
        /// Any new code needs an unused value to stay distinct.
        /// </summary>
        public const int TextChat = 0;
        public const int TextChat4Transit = 1;
        public const int ImageChat = 2;
        public const int RecallMsg = 3;
        public const int ClientSyncCallServer = 4;
        public const int VideoRequest = 5;
        public const int VideoResult = 6;
        public const int CloseVideo = 7;
        public const int NetReasonCloseVideo = 8;
        public const int BusyLine = 9;

        /// <summary>
        /// Assist codes continue at 10 so they never collide with codes 0 to 9.
        /// </summary>
        public const int AssistReceive = 10;
        public const int AssistGusetReject = 11;
        public const int AssistGusetAgree = 12;
        public const int AssistOwnerClose = 13;
        public const int AssistGusetClose = 14;
    }
}
