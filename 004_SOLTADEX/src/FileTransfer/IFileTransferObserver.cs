namespace FileTransfer
{

    using ESBasic;

    using SOLTADEX.Communication.Plus.FileTransceiver;

    using Snapshots;

    /// <summary>
    /// Contract for one file transfer: sending packages, cancelling, reporting state and raising
    /// progress, disruption and completion callbacks.
    /// </summary>
    internal interface IFileTransferObserver
    {

        void SendFilePackage(FilePackage package);

        /// <summary>
        /// notifyOther and cause travel with the cancel request; disrupttedType records why the
        /// transfer stopped.
        /// </summary>
        void Cancel(FileTransDisrupttedType disrupttedType, bool notifyOther, string cause);

        /// <summary>
        /// SpecialName only sets a metadata flag; this is still a plain method that callers invoke
        /// by name, and each Add must be matched by a Remove.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void AddFileSendedListener(CbFileSendedProgress value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemoveFileSendedListener(CbFileSendedProgress value);

        FileRecord GetTransferState();

        void ProcessPending();

        [System.Runtime.CompilerServices.SpecialName]
        void AddFileTransDisruptedListener(CbFileTransDisruptted value);

        [System.Runtime.CompilerServices.SpecialName]
        void RemoveFileTransDisruptedListener(CbFileTransDisruptted value);


        [System.Runtime.CompilerServices.SpecialName]
        bool IsTransferring();

        [System.Runtime.CompilerServices.SpecialName]
        string GetLocalPath();

        /// <summary>
        /// Size and transferred count are unsigned, so neither can go negative; compare them in
        /// ulong to avoid narrowing.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        ulong GetFileSize();

        [System.Runtime.CompilerServices.SpecialName]
        string GetFileName();

        [System.Runtime.CompilerServices.SpecialName]
        string GetSourceAddress();

        [System.Runtime.CompilerServices.SpecialName]
        ulong GetTransferredBytes();


        /// <summary>
        /// Raised with a string argument once the transfer is reported complete.
        /// </summary>
        event CbGeneric<string> FileTransCompleted;
    }
}
