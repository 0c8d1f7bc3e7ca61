/*
 * Declares internal contracts that share the Message type and the file-transfer delegates: a
 * serializer that builds and unpacks messages, a recording sink for media and file bytes, a
 * file-transfer request handler, a registry of message transformers, filters and status listeners,
 * a per-project transfer task, and P/Invoke entry points into Windows libraries. None of these
 * types holds state. The interfaces pass a Message or a project ID between callers and
 * implementers, and the native methods return HRESULTs or pointers straight from Windows.
 */
using System;
using System.Runtime.InteropServices;

namespace Sessions6
{
    /// <summary>
    /// Builds and unpacks SOLTADEX.Communication.Basic.Message values. Each shorter Resolve overload leaves off
    /// trailing arguments, so pick the overload that matches the fields you actually have.
    /// </summary>
    internal interface IMessageSerializer : ClientOptions
    {
        [System.Runtime.CompilerServices.SpecialName]
        ConnectionMode CurrentSession();
        /// <summary>
        /// TResult must be a reference type with a public parameterless constructor, so an
        /// implementation can create an instance before it fills that instance from the message.
        /// </summary>
        TResult Create<TResult>(SOLTADEX.Communication.Basic.Message message) where TResult : class, new();
        /// <summary>
        /// Builds a message from a device kind and a body; TBody must be a reference type here and
        /// in every other Resolve overload that takes a body.
        /// </summary>
        SOLTADEX.Communication.Basic.Message Resolve<TBody>(ChatMessages.DeviceKind kind, TBody body) where TBody : class;
        SOLTADEX.Communication.Basic.Message Resolve<TBody>(string userID, int informationType, TBody body, string destUserID, int tag) where TBody : class;
        SOLTADEX.Communication.Basic.Message Resolve<TBody>(string userID, int informationType, TBody body, string destUserID) where TBody : class;
        SOLTADEX.Communication.Basic.Message Resolve<TBody>(string userID, int informationType, TBody body) where TBody : class;
        SOLTADEX.Communication.Basic.Message Resolve(string userID, int informationType);
        ChatMessages.DeviceKind MapDeviceKind(ChatMessages.DeviceKind kind);

    }
}

namespace Recording
{
    internal interface IMessageHandler
    {
        /// <summary>
        /// isKeyFrame is nullable, so implementers must accept null as well as true and false.
        /// </summary>
        void SaveMediaData(SOLTADEX.MultimediaDeviceType deviceType, string ownerID, string tag, System.Nullable<bool> isKeyFrame, byte[] data);
        void SaveFileData(string ownerID, string fileName, byte[] data);

    }
}

namespace FileTransfer6
{
    /// <summary>
    /// Shares its name with Recording.IMessageHandler; the two are separate types only because they
    /// sit in different namespaces, so code that uses both must qualify the name.
    /// </summary>
    internal interface IMessageHandler
    {
        FileTransferEvents.IFileTransferService FileTransferingEvents { get; }
        event ESBasic.CbGeneric<ServerInfo.FileTransferInfo> FileRequestSent;
        event FileSendCallbacks.FileSendCallback FileRequestReceived;
        /// <summary>
        /// RejectFile, CancelTransfering and BeginReceiveFile all take the same projectID string
        /// that GetProject looks up, so a project is addressed by that key through rejection,
        /// cancellation and receipt.
        /// </summary>
        void RejectFile(string projectID);
        void CancelTransfering(string projectID);
        void BeginReceiveFile(string projectID, string savePath);
        ServerInfo.FileTransferInfo GetProject(string projectID);

    }
}

namespace Connections2
{
    /// <summary>
    /// Holds three kinds of hooks: transformers, filters and status callbacks. Transform and Wrap
    /// each return a Message, so callers must use the returned value and not the one they passed
    /// in.
    /// </summary>
    internal interface ChannelRegistry
    {
        /// <summary>
        /// Filters and status handlers have matching remove methods but transformers do not, so a
        /// transformer added here cannot be removed through this interface.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void AddConnectionListener(MessageTransform.IMessageTransformer transformer);
        [System.Runtime.CompilerServices.SpecialName]
        void AddOnlineListener(MessageFiltering.IMessageFilter filter);
        [System.Runtime.CompilerServices.SpecialName]
        void RemoveOnlineListener(MessageFiltering.IMessageFilter filter);
        SOLTADEX.Communication.Basic.Message Transform(SOLTADEX.Communication.Basic.Message message);
        SOLTADEX.Communication.Basic.Message Wrap(SOLTADEX.Communication.Basic.Message message);
        [System.Runtime.CompilerServices.SpecialName]
        void AddStatusListener(ESBasic.CbGeneric<SOLTADEX.Communication.Basic.Message> handler);
        [System.Runtime.CompilerServices.SpecialName]
        void RemoveStatusListener(ESBasic.CbGeneric<SOLTADEX.Communication.Basic.Message> handler);

    }
}

namespace FileTransferSessions
{
    /// <summary>
    /// Progress and disruption handlers are attached through add and remove methods, while
    /// completion is a plain event. Cancel takes the same two types as the disruption callback's
    /// last two parameters.
    /// </summary>
    internal interface GroupTransferTask
    {
        [System.Runtime.CompilerServices.SpecialName]
        void AddProgressListener(SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress handler);
        [System.Runtime.CompilerServices.SpecialName]
        void RemoveProgressListener(SOLTADEX.Communication.Plus.FileTransceiver.CbFileSendedProgress handler);
        [System.Runtime.CompilerServices.SpecialName]
        void AddDisruptionListener(SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted handler);
        [System.Runtime.CompilerServices.SpecialName]
        void RemoveDisruptionListener(SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransDisruptted handler);
        event SOLTADEX.Communication.Plus.FileTransceiver.CbFileTransCompleted FileTransCompleted;
        void SetAutoAccept(bool autoAccept);
        void Cancel(SOLTADEX.Communication.Plus.FileTransceiver.FileTransDisrupttedType disrupttedType, string cause);
        Snapshots.FileRecord GetTransferInfo();
        void Start();
        [System.Runtime.CompilerServices.SpecialName]
        bool IsCompleted();
        [System.Runtime.CompilerServices.SpecialName]
        string GetProjectId();
        [System.Runtime.CompilerServices.SpecialName]
        string GetSavePath();
        [System.Runtime.CompilerServices.SpecialName]
        void SetSavePath(string savePath);
        /// <summary>
        /// The total size is ulong, which matches the UInt64 totals the progress callback reports,
        /// while block size, transferred count and priority are int.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        ulong GetTotalSize();
        [System.Runtime.CompilerServices.SpecialName]
        int GetBlockSize();
        [System.Runtime.CompilerServices.SpecialName]
        void SetBlockSize(int blockSize);
        [System.Runtime.CompilerServices.SpecialName]
        int GetTransferredCount();
        [System.Runtime.CompilerServices.SpecialName]
        void SetTransferredCount(int count);
        [System.Runtime.CompilerServices.SpecialName]
        int GetPriority();
        [System.Runtime.CompilerServices.SpecialName]
        void SetPriority(int priority);
    }
}

namespace NativeInterop
{
    /// <summary>
    /// Each method binds a Windows export directly. The int results are HRESULTs, 0 on success and
    /// negative on failure, and no exception is thrown, so callers must check them.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// reserved must be 0; on success, bindContext receives a new bind context that
        /// MkParseDisplayName can use.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ole32.dll", EntryPoint = "CreateBindCtx")]
        public static extern int CreateBindCtx(int reserved, out System.Runtime.InteropServices.ComTypes.IBindCtx bindContext);

        /// <summary>
        /// Strings marshal as UTF-16. eaten receives the number of characters of displayName that
        /// were parsed, so when parsing stops early it marks where parsing stopped.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ole32.dll", EntryPoint = "MkParseDisplayName", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int MkParseDisplayName(System.Runtime.InteropServices.ComTypes.IBindCtx bindContext, string displayName, ref int eaten, out System.Runtime.InteropServices.ComTypes.IMoniker moniker);

        /// <summary>
        /// count is pointer-sized, the two regions must not overlap, each must span count bytes,
        /// and the returned pointer is destination.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern IntPtr memcpy(IntPtr destination, IntPtr source, UIntPtr count);

        /// <summary>
        /// Shows a modal property-sheet dialog and returns after the user closes it. unknown passes
        /// one object's interface pointer by reference, and pageIds points to pageCount page
        /// CLSIDs.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("olepro32.dll", EntryPoint = "OleCreatePropertyFrame")]
        public static extern int OleCreatePropertyFrame(IntPtr owner, int x, int y, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string caption, int objectCount, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ref object unknown, int pageCount, IntPtr pageIds, int localeId, int reserved, IntPtr reservedPointer);
    }
}
