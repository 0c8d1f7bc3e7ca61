/*
 * Wraps outgoing application payloads into typed messages built by a codec and hands them to a
 * channel manager, picking among the channel's SendP2P, Send and SendToPeer routes by target and
 * delivery mode. Initialize stores the sender ID. The message-type room, codec and channel setters
 * must also run before any send, because every send path reads all three. Large payloads are split
 * into numbered fragments that share one blob ID. QueryBlob sends its query as fragments and then
 * polls a result table that AddQueryResult fills, keyed by the last fragment's message ID.
 * Acknowledged sends and asynchronous queries route their replies through private callbacks that
 * unpack the caller's handler and state.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using SOLTADEX.Communication.Plus.Application;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using SOLTADEX.Communication.Basic;
using ESBasic.ObjectManagement.Managers;
using Resources;
using Callbacks;
using Containers;
using AppErrors;
using Messages;

namespace Messaging
{
    internal class BlobMessenger : MessageChannel
    {
        /// <summary>
        /// Shared between AddQueryResult, which writes, and QueryBlob, which polls, reads and
        /// removes; keys are the message ID of a query's last fragment.
        /// </summary>
        private ObjectManager<int, byte[]> queryResults = new ObjectManager<int, byte[]>();
        private bool initialized;
        private string currentUserID;
        private CustomizeMessageTypeRoom messageTypeRoom;
        private MessageCodec messageCodec;
        private ChannelManager channel;
        /// <summary>
        /// Incremented atomically once per SendFragments call, so concurrent blobs get distinct
        /// IDs; the first blob gets 1.
        /// </summary>
        private int blobIdSeed;

        [MethodImpl(MethodImplOptions.NoInlining)]
internal void AddQueryResult(int messageID,byte[] result)
{
    this.queryResults.Add(messageID, result);
}
public bool Initialized
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    get
    {
        return initialized;
    }
}
[MethodImpl(MethodImplOptions.NoInlining)]
public void Initialize(string userID)
{
    this.currentUserID = userID;
    initialized = true;
}
public CustomizeMessageTypeRoom MessageTypeRoom
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    get
    {
        return messageTypeRoom;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    set
    {
        this.messageTypeRoom = value;
    }
}
public MessageCodec MessageCodec
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    set
    {
        messageCodec = value;
    }
}
public ChannelManager Channel
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    set
    {
        channel = value;
    }
}
[MethodImpl(MethodImplOptions.NoInlining)]
public bool Send(string targetUserID,int informationType,byte[] info,bool post,ActionTypeOnChannelIsBusy action)
{
    // Shorthand for the DoubleChannel delivery mode.
    return Send(targetUserID, informationType, info, post, action, DeliveryMode.DoubleChannel);
}
[MethodImpl(MethodImplOptions.NoInlining)]
public bool Send(string targetUserID,int informationType,byte[] info,bool post,ActionTypeOnChannelIsBusy action,DeliveryMode mode)
{
    // A null target becomes a decoded resource string; the comparison below treats that same
    // string as the signal to use SendP2P.
    if(targetUserID==null)
    {
        targetUserID=ResourceStringDecoder.DecodeResourceString(23612);
    }

    // The post flag only switches the message type here; it is also passed on to whichever channel
    // route is chosen.
    int messageType=this.messageTypeRoom.InformationBySend;
    if(post)
    {
        messageType=this.messageTypeRoom.InformationByPost;
    }

    Message message=messageCodec.CreateMessage<BinaryInformationContract>(this.currentUserID,messageType,new
BinaryInformationContract(informationType,info),targetUserID);

    bool sent;
    // Route choice: the default target or IfClosedUsePost uses SendP2P, DoubleChannel uses Send,
    // and any other mode, such as IfClosedUseSend, uses SendToPeer with MessageKind.Send.
    if(targetUserID==ResourceStringDecoder.DecodeResourceString(23612)||mode==DeliveryMode.IfClosedUsePost)
    {
        sent=channel.SendP2P(message,post,action);
    }
    else if(mode==DeliveryMode.DoubleChannel)
    {
        sent=channel.Send(message,post,action);
    }
    else 
    {
        sent=channel.SendToPeer(message,MessageKind.Send,post,targetUserID,action);
    }

    return sent;
}
[MethodImpl(MethodImplOptions.NoInlining)]
public bool SendByKind(string targetUserID,int informationType,byte[] info,MessageKind kind,bool post,ActionTypeOnChannelIsBusy action)
{
    int messageType;
    if(post)
    {
        messageType=this.messageTypeRoom.InformationByPost;
    }
    else 
    {
        messageType=this.messageTypeRoom.InformationBySend;
    }

    Message message=messageCodec.CreateMessage<BinaryInformationContract>(this.currentUserID,messageType,new
BinaryInformationContract(informationType,info),targetUserID);
    // Unlike Send, the target is not defaulted and the route is always SendToPeer with the
    // caller's kind.
    bool sent=channel.SendToPeer(message, kind, post, targetUserID, action);
    return sent;
}
[MethodImpl(MethodImplOptions.NoInlining)]
public void SendImmediately(string targetUserID,int informationType,byte[] info)
{
    Message message=messageCodec.CreateMessage<BinaryInformationContract>(this.currentUserID,this.messageTypeRoom.InformationBySend,new
BinaryInformationContract(informationType,info),targetUserID);
    // Blocks on the channel with a null reply type, and the target is passed through without null
    // substitution.
    channel.SendP2PAndAwaitReply(message, null);
}
[MethodImpl(MethodImplOptions.NoInlining)]
public void SendCertainly(string targetUserID,int informationType,byte[] info)
{
    if(targetUserID==null)
    {
        targetUserID=ResourceStringDecoder.DecodeResourceString(23612);
    }

    Message message=messageCodec.CreateMessage<BinaryInformationContract>(this.currentUserID,this.messageTypeRoom.InformationNeedAck,new
BinaryInformationContract(informationType,info),targetUserID);
    // Blocks until a reply of the room's Ack type arrives; any result or failure comes only from
    // the channel call.
    channel.SendAndAwaitReply(message, this.messageTypeRoom.Ack);
}
[MethodImpl(MethodImplOptions.NoInlining)]
public void SendCertainly(string targetUserID,int informationType,byte[] info,ResultHandler handler,object state)
{
    if(targetUserID==null)
    {
        targetUserID=ResourceStringDecoder.DecodeResourceString(23612);
    }

    Message message=messageCodec.CreateMessage<BinaryInformationContract>(this.currentUserID,this.messageTypeRoom.InformationNeedAck,new
BinaryInformationContract(informationType,info),targetUserID);
    // The handler and state are packed into one object so OnAckResult can recover them when the
    // ack or an error arrives.
    channel.SendWithCallback(message, this.messageTypeRoom.Ack,new
ResponseCallback(this.OnAckResult),new CallbackState<ResultHandler>(handler,
state
));
}
[MethodImpl(MethodImplOptions.NoInlining)]
private void OnAckResult(Exception error,Message ack,object state)
{
    // Success is reported as error being null; a null handler means the outcome is dropped.
    CallbackState<ResultHandler> callbackState=(CallbackState<ResultHandler>)state;
    if(callbackState.GetStore()!=null)
    {
        callbackState.GetStore()(error==null,callbackState.GetTag());
    }
}
[MethodImpl(MethodImplOptions.NoInlining)]
public void SendBlob(string targetUserID,int informationType,byte[] blob,int fragmentSize)
{
    this.SendBlob(targetUserID, informationType, blob, fragmentSize, DeliveryMode.DoubleChannel);
}
[MethodImpl(MethodImplOptions.NoInlining)]
public void SendBlob(string targetUserID,int informationType,byte[] blob,int fragmentSize,DeliveryMode mode)
{
    // The message ID that SendFragments returns is discarded here.
    this.SendFragments(targetUserID, informationType, blob, fragmentSize, mode, this.messageTypeRoom.BlobInformation);
}
[MethodImpl(MethodImplOptions.NoInlining)]
private int SendFragments(string targetUserID,int informationType,byte[] blob,int fragmentSize,DeliveryMode mode,int messageType)
{
    // Rejected before a blob ID is taken or anything is sent; zero would otherwise divide by zero
    // in the fragment count.
    if(fragmentSize<=0)
    {
        throw new ArgumentException(ResourceStringDecoder.DecodeResourceString(30640));
    }

    if(targetUserID==null)
    {
        targetUserID=ResourceStringDecoder.DecodeResourceString(23612);
    }

    // The ID is taken even for an empty blob, so every call advances the seed.
    int blobID=Interlocked.Increment(ref blobIdSeed);
    // A null or empty blob becomes one fragment with index 0, null data and the last flag set. It
    // always goes through SendP2P whatever the mode, and its message ID is returned.
    if(blob==null||blob.Length==0)
    {
        BlobFragmentContract emptyFragment=new
BlobFragmentContract(blobID,informationType,0,null,true);
        Message emptyMessage=messageCodec.CreateMessage<BlobFragmentContract>(currentUserID,messageType,emptyFragment,targetUserID);
        if(!channel.SendP2P(emptyMessage,false,ActionTypeOnChannelIsBusy.Continue))
        {
            throw new Exception(ResourceStringDecoder.DecodeResourceString(30734));
        }

        return emptyMessage.Header.MessageID;
    }

    // Ceiling division: 2500 bytes with size 1200 gives 2 full fragments plus a remainder of 100,
    // so 3 fragments.
    int fragmentCount=blob.Length/fragmentSize;
    bool hasRemainder=blob.Length%fragmentSize>0;
    if(hasRemainder)
    {
        fragmentCount++;
    }

    int lastMessageID=0;
    for(int index=0;index<fragmentCount;index++)
    {
        // Checked before each fragment, so a drop mid-blob throws after earlier fragments have
        // already gone; IfClosedUseSend skips the check.
        if(!channel.Connected.Value&&mode!=DeliveryMode.IfClosedUseSend)
        {
            throw new Exception(ResourceStringDecoder.DecodeResourceString(30800));
        }

        byte[] fragment;
        // Only the last fragment is sized to what remains. For 2500 bytes at 1200, index 2 gets
        // 2500 - 2400 = 100 bytes, and an exact multiple leaves the last one full size.
        if(index<fragmentCount-1)
        {
            fragment=new
byte[fragmentSize];
        }
        else 
        {
            fragment=new
byte[blob.Length-index*fragmentSize];
        }

        Buffer.BlockCopy(blob,index*fragmentSize,fragment,0,fragment.Length);
        BlobFragmentContract contract=new
BlobFragmentContract(blobID,informationType,index,fragment,index==fragmentCount-1);
        Message message=messageCodec.CreateMessage<BlobFragmentContract>(currentUserID,messageType,contract,targetUserID);
        // Overwritten each pass, so the returned value is the last fragment's ID, which QueryBlob
        // uses as its result key.
        lastMessageID=message.Header.MessageID;
        bool sent;
        if(targetUserID==ResourceStringDecoder.DecodeResourceString(23612)||mode==DeliveryMode.IfClosedUsePost)
        {
            sent=channel.SendP2P(message,false,ActionTypeOnChannelIsBusy.Continue);
        }
        else if(mode==DeliveryMode.DoubleChannel)
        {
            sent=channel.Send(message,false,ActionTypeOnChannelIsBusy.Continue);
        }
        else 
        {
            sent=channel.SendToPeer(message,MessageKind.Send,false,targetUserID,ActionTypeOnChannelIsBusy.Continue);
        }

        // The first fragment that fails aborts the loop with an exception, and the rest are not
        // sent.
        if(!sent)
        {
            throw new Exception(ResourceStringDecoder.DecodeResourceString(30734));
        }
    }

    return lastMessageID;
}
[MethodImpl(MethodImplOptions.NoInlining)]
public byte[] QueryBlob(int informationType,byte[] query)
{
    // The null target becomes the default string, so each fragment takes SendP2P; fragments are
    // 1200 bytes and use the BlobQuery type.
    int messageID=this.SendFragments(null,informationType,query,1200,DeliveryMode.IfClosedUsePost,this.messageTypeRoom.BlobQuery);
    DateTime start=DateTime.Now;
    while(true)
    {
        // Polls every 5 ms until AddQueryResult stores the returned ID, using wall-clock time
        // against the response store's TimeoutSec as the limit.
        bool received=queryResults.Contains(messageID);
        if(received)
        {
            break;
        }

        Thread.Sleep(5);
        TimeSpan elapsed=DateTime.Now-start;
        bool timeout=elapsed.TotalSeconds>=this.channel.GetResponseStore().TimeoutSec;
        if(timeout)
        {
            throw new
TimeoutException(ResourceStringDecoder.DecodeResourceString(30886));
        }
    }

    // The entry is removed after reading so each result is handed out once.
    byte[] result=queryResults.Get(messageID);
    queryResults.Remove(messageID);
    return result;
}
[MethodImpl(MethodImplOptions.NoInlining)]
public byte[] Query(string targetUserID,int informationType,byte[] info)
{
    if(targetUserID==null)
    {
        targetUserID=ResourceStringDecoder.DecodeResourceString(23612);
    }

    Message request=messageCodec.CreateMessage<BinaryInformationContract>(this.currentUserID,this.messageTypeRoom.Request,new
BinaryInformationContract(informationType,info),targetUserID);
    // Blocks for a Response-type reply; a body the codec cannot parse turns into a
    // ChannelException naming the target and information type.
    Message response=channel.SendAndAwaitReply(request, this.messageTypeRoom.Response);
    BinaryInformationContract contract=messageCodec.ParseBody<BinaryInformationContract>(response);
    if(contract==null)
    {
        string errorMessage=string.Format(ResourceStringDecoder.DecodeResourceString(30384),targetUserID,informationType);
        throw new ChannelException(errorMessage);
    }

    return contract.Content;
}
[MethodImpl(MethodImplOptions.NoInlining)]
public void Query(string targetUserID,int informationType,byte[] info,CallbackHandler handler,object state)
{
    if(targetUserID==null)
    {
        targetUserID=ResourceStringDecoder.DecodeResourceString(23612);
    }

    Message request=messageCodec.CreateMessage<BinaryInformationContract>(this.currentUserID,this.messageTypeRoom.Request,new
BinaryInformationContract(informationType,info),targetUserID);
    // Same pattern as the callback form of SendCertainly, with OnQueryResponse unpacking the
    // reply.
    channel.SendWithCallback(request, this.messageTypeRoom.Response,new
ResponseCallback(this.OnQueryResponse),new CallbackState<CallbackHandler>(handler,
state
));
}
[MethodImpl(MethodImplOptions.NoInlining)]
private void OnQueryResponse(Exception error,Message response,object state)
{
    CallbackState<CallbackHandler> callbackState=(CallbackState<CallbackHandler>)state;
    byte[] result=null;
    // The body is parsed only when the channel reported no error; an unparsable body becomes a
    // ChannelException passed on with a null result.
    if(error==null)
    {
        BinaryInformationContract contract=messageCodec.ParseBody<BinaryInformationContract>(response);
        if(contract!=null)
        {
            result=contract.Content;
        }
        else 
        {
            error=new
ChannelException(ResourceStringDecoder.DecodeResourceString(30516));
        }
    }

    // With no handler, the parsed result or error is dropped.
    if(callbackState.GetStore()==null)
    {
        return;
    }

    callbackState.GetStore()(error,result,callbackState.GetTag());
}
[MethodImpl(MethodImplOptions.NoInlining)]
internal void SendBlobAndTag(string targetUserID,int informationType,byte[] blob,string tag,int fragmentSize)
{
    if(targetUserID==null)
    {
        targetUserID=ResourceStringDecoder.DecodeResourceString(23612);
    }

    // Blob and tag are serialized together and then fragmented as one payload of the
    // BlobByRapidEngine type, always in DoubleChannel mode.
    BlobAndTagContract contract=new
BlobAndTagContract(blob,tag);
    byte[] serialized=PropertySerialization.Serializer.GetInstance().Serialize<BlobAndTagContract>(contract);
    this.SendFragments(targetUserID,informationType,serialized,fragmentSize,DeliveryMode.DoubleChannel,this.messageTypeRoom.BlobByRapidEngine);
}
    [MethodImpl(MethodImplOptions.NoInlining)]
public void Send(int informationType,byte[] info)
{
    // Chain: null target, then no post and Continue, then DoubleChannel in the full overload,
    // where the null target is replaced by the default string.
    Send(null, informationType, info);
}
[MethodImpl(MethodImplOptions.NoInlining)]
public void Send(string targetUserID,int informationType,byte[] info)
{
    Send(targetUserID, informationType, info, false, ActionTypeOnChannelIsBusy.Continue);
}
[MethodImpl(MethodImplOptions.NoInlining)]
public byte[] Query(int informationType,byte[] info)
{
    // The null target is replaced by the default string inside the full Query overload.
    return Query(null, informationType, info);
}
        }
    }
