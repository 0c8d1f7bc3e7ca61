/*
 * Holds one client endpoint, a messenger and an owner ID, and sends every outgoing message from
 * this panel to that single endpoint. CoursewareTransferView and the presenter set up by
 * WhiteBoardPanel send through it, so everything they emit reaches the same client under the same
 * owner. Progress uses fixed code 155 and message boxes use fixed code 156. SendServiceMessage and
 * SendContract let the caller choose the code. SetVisiable and ShowTipMessage send nothing.
 */
using SOLTADEX.Passive.WhiteBoard;
using SOLTADEX.Service4Web;
namespace ImageConversion
{
    internal class ImageConvertPanel : SOLTADEX.Passive.WhiteBoard.IImageConvertPanel
    {
        private Messaging.MessageSender messenger;
        /// <summary>
        /// Set once in the constructor, so a panel cannot be pointed at a different client
        /// afterwards.
        /// </summary>
        private System.Net.IPEndPoint clientEndPoint;
        private string ownerId;
        public event ESBasic.CbGeneric Disposed;
        public ImageConvertPanel(Messaging.MessageSender messenger, System.Net.IPEndPoint clientEndPoint, string ownerId)
        {
            this.messenger = messenger;
            this.clientEndPoint = clientEndPoint;
            this.ownerId = ownerId;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetOwnerId()
        {
            return this.ownerId;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnProgressChanged(int stepCount, int currentStepIndex)
        {
            // Step progress is sent as a total step count and a current index, both taken as
            // given, with no range check between them.
            CoursewareProgressChangedContract coursewareProgressChangedContract = new CoursewareProgressChangedContract(this.ownerId, stepCount, currentStepIndex);
            this.messenger.SendContract(this.clientEndPoint, 155, coursewareProgressChangedContract);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetVisiable(bool vi)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ShowMessageBox(string msg)
        {
            // The message box text goes out as a plain string under code 156, with no contract or
            // owner ID attached.
            this.messenger.SendToClient(this.clientEndPoint, 156, msg);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ShowTipMessage(string msg, bool stopRefresh)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SendServiceMessage(int commandCode, string s)
        {
            this.messenger.SendToClient(this.clientEndPoint, commandCode, s);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SendContract(int commandCode, SOLTADEX.Service4Web.IBaseContract contract)
        {
            // The caller picks the command code, so the client must already know which contract
            // type each code carries.
            this.messenger.SendContract(this.clientEndPoint, commandCode, contract);
        }
    }
}
