namespace FileTransferEvents
{
    /// <summary>
    /// The Add and Remove pairs act as event accessors. Pass Remove the same delegate instance
    /// given to Add, because delegate removal matches on target and method.
    /// </summary>
    internal interface IFileTransferService
    {
        [System.Runtime.CompilerServices.SpecialName]
        void AddFileSentListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo> handler);
        [System.Runtime.CompilerServices.SpecialName]
        void RemoveFileSentListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo> handler);
        [System.Runtime.CompilerServices.SpecialName]
        void AddFileReceivedListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo> handler);
        [System.Runtime.CompilerServices.SpecialName]
        void RemoveFileReceivedListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo> handler);
        [System.Runtime.CompilerServices.SpecialName]
        void AddFileCompletedListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo> handler);
        [System.Runtime.CompilerServices.SpecialName]
        void RemoveFileCompletedListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo> handler);
        [System.Runtime.CompilerServices.SpecialName]
        void AddProgressListener(SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress handler);
        [System.Runtime.CompilerServices.SpecialName]
        void RemoveProgressListener(SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress handler);
        [System.Runtime.CompilerServices.SpecialName]
        void AddDisruptionListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo, SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType> handler);
        [System.Runtime.CompilerServices.SpecialName]
        void RemoveDisruptionListener(ESBasic.CbGeneric<ServerInfo.FileTransferInfo, SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType> handler);
        event ESBasic.CbGeneric<ServerInfo.FileTransferInfo> FileTransCompleted;
    }
}
