/*
 * Routes incoming channel messages by the message-type codes held in a CustomizeMessageTypeRoom,
 * and sends outgoing information, requests, acks and fragmented blobs. ProcessMessage is the entry
 * point: each message is handled locally, relayed to its destination user, or pushed into the
 * response queue where blocked senders and registered callbacks wait for it. Locally addressed
 * work goes through DispatchMessage into HandleMessage, either inline or via a WorkDispatcher on
 * the server side, and HandleMessage hands payloads to the IConnectionHost request handler. The
 * setters must be called before Initialize, which builds the response queue and subscribes to
 * disconnects, and Initialize must run before any message traffic.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using App.WorkDispatch;
using ESBasic;
using InformationHandling;
using Naming;
using PropertySerialization;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using ResponseQueues;
using AppErrors;
using Containers;
using Messaging.Handlers;
using StateModels;
using UserSessions;

namespace Messaging
{
	internal class MessageDispatcher : IMessageHandler, IInformationService
	{
		/// <summary>
		/// Starts with a fresh blob assembler and a logger that discards output, so logging works
		/// even if SetLogger is never called.
		/// </summary>
		public MessageDispatcher()
		{
			this.blobAssembler = new BlobAssembler();
			this.logger = new ESBasic.Loggers.EmptyAgileLogger();
		}

		/// <summary>
		/// Adds a subscriber with a lock-free compare-and-swap loop: if another thread replaced the
		/// delegate between the read and the exchange, the loop retries with the newer value, so
		/// concurrent adds and removes are not lost.
		/// </summary>
		public void AddInformationHandler(CbGeneric<Envelope> a)
		{
			CbGeneric<Envelope> cbGeneric = this.informationHandler;
			for (;;)
			{
				CbGeneric<Envelope> cbGeneric2 = cbGeneric;
				CbGeneric<Envelope> value = (CbGeneric<Envelope>)Delegate.Combine(cbGeneric2, a);
				cbGeneric = Interlocked.CompareExchange<CbGeneric<Envelope>>(ref this.informationHandler, value, cbGeneric2);
				if (cbGeneric == cbGeneric2)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Same compare-and-swap loop as the add method; removing a delegate that was never added
		/// leaves the chain unchanged.
		/// </summary>
		public void RemoveInformationHandler(CbGeneric<Envelope> a)
		{
			CbGeneric<Envelope> cbGeneric = this.informationHandler;
			for (;;)
			{
				CbGeneric<Envelope> cbGeneric2 = cbGeneric;
				CbGeneric<Envelope> value = (CbGeneric<Envelope>)Delegate.Remove(cbGeneric2, a);
				cbGeneric = Interlocked.CompareExchange<CbGeneric<Envelope>>(ref this.informationHandler, value, cbGeneric2);
				if (cbGeneric == cbGeneric2)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Subscribers here receive relayed messages whose destination user is offline and which
		/// are not blob fragments.
		/// </summary>
		public void AddRelayHandler(CbGeneric<Envelope> a)
		{
			CbGeneric<Envelope> cbGeneric = this.relayHandler;
			for (;;)
			{
				CbGeneric<Envelope> cbGeneric2 = cbGeneric;
				CbGeneric<Envelope> value = (CbGeneric<Envelope>)Delegate.Combine(cbGeneric2, a);
				cbGeneric = Interlocked.CompareExchange<CbGeneric<Envelope>>(ref this.relayHandler, value, cbGeneric2);
				if (cbGeneric == cbGeneric2)
				{
					break;
				}
			}
		}

		public void RemoveRelayHandler(CbGeneric<Envelope> a)
		{
			CbGeneric<Envelope> cbGeneric = this.relayHandler;
			for (;;)
			{
				CbGeneric<Envelope> cbGeneric2 = cbGeneric;
				CbGeneric<Envelope> value = (CbGeneric<Envelope>)Delegate.Remove(cbGeneric2, a);
				cbGeneric = Interlocked.CompareExchange<CbGeneric<Envelope>>(ref this.relayHandler, value, cbGeneric2);
				if (cbGeneric == cbGeneric2)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Raised only when a BlobByRapidEngine blob has been fully reassembled, with the sender
		/// id, the assembled envelope's GetRetryCount value, and the message bytes and tag unpacked
		/// from the payload.
		/// </summary>
		internal event CbGeneric<string, int, byte[], string> MessageReceived
		{
			add
			{
				CbGeneric<string, int, byte[], string> cbGeneric = this.messageReceived;
				for (;;)
				{
					CbGeneric<string, int, byte[], string> cbGeneric2 = cbGeneric;
					CbGeneric<string, int, byte[], string> value2 = (CbGeneric<string, int, byte[], string>)Delegate.Combine(cbGeneric2, value);
					cbGeneric = Interlocked.CompareExchange<CbGeneric<string, int, byte[], string>>(ref this.messageReceived, value2, cbGeneric2);
					if (cbGeneric == cbGeneric2)
					{
						break;
					}
				}
			}
			remove
			{
				CbGeneric<string, int, byte[], string> cbGeneric = this.messageReceived;
				for (;;)
				{
					CbGeneric<string, int, byte[], string> cbGeneric2 = cbGeneric;
					CbGeneric<string, int, byte[], string> value2 = (CbGeneric<string, int, byte[], string>)Delegate.Remove(cbGeneric2, value);
					cbGeneric = Interlocked.CompareExchange<CbGeneric<string, int, byte[], string>>(ref this.messageReceived, value2, cbGeneric2);
					if (cbGeneric == cbGeneric2)
					{
						break;
					}
				}
			}
		}

		public IContentProcessor GetContentProcessor()
		{
			return this.contentProcessor;
		}

		public void SetContentProcessor(IContentProcessor a)
		{
			this.contentProcessor = a;
		}

		public void SetMessageSerializer(MessageCodec a)
		{
			this.messageSerializer = a;
		}

		public void SetSender(IChannelHandler a)
		{
			this.sender = a;
		}

		public CustomizeMessageTypeRoom GetMessageTypes()
		{
			return this.messageTypes;
		}

		public void SetMessageTypes(CustomizeMessageTypeRoom a)
		{
			this.messageTypes = a;
		}

		public void SetRequestHandler(IConnectionHost a)
		{
			this.requestHandler = a;
		}

		public IUserManager GetUserConnections()
		{
			return this.userManager;
		}

		public void SetUserConnections(IUserManager a)
		{
			this.userManager = a;
		}

		public int GetNodeId()
		{
			return this.nodeId;
		}

		public void SetNodeId(int a)
		{
			this.nodeId = a;
		}

		public void SetUserOnlineChecker(IConnectionManager a)
		{
			this.userOnlineChecker = a;
		}

		public int GetChannelId()
		{
			return this.channelId;
		}

		public void SetChannelId(int a)
		{
			this.channelId = a;
		}

		/// <summary>
		/// A null logger is ignored, so the logger field is never left null.
		/// </summary>
		public void SetLogger(ESBasic.Loggers.IAgileLogger a)
		{
			if (a != null)
			{
				this.logger = a;
			}
		}

		internal WorkDispatcher GetPollingWorker()
		{
			return this.pollingWorker;
		}

		/// <summary>
		/// Uses channelId and nodeId for the response queue and subscribes on userManager, so
		/// SetChannelId, SetNodeId and SetUserConnections must already have been called. The
		/// polling worker is created only for the server side; on any other state, locally
		/// addressed messages are handled on the calling thread.
		/// </summary>
		public void Initialize(ChannelState a, int b)
		{
			this.responseQueue = new ResponseQueue(this.channelId, this.nodeId);
			this.userManager.SomeOneDisconnected += this.OnSomeOneDisconnected;
			if (a == ChannelState.ServerSide)
			{
				this.pollingWorker = new WorkDispatcher(b, new CbGeneric<Message>(this.OnWorkMessage));
			}
		}

		/// <summary>
		/// Drops any partially assembled blob fragments held for the disconnected user, so they do
		/// not accumulate.
		/// </summary>
		private void OnSomeOneDisconnected(UserData a, DisconnectReason b)
		{
			this.blobAssembler.RemoveUser(a.UserID);
		}

		public bool CanProcess(int a)
		{
			return this.messageTypes.Contains(a);
		}

		/// <summary>
		/// Worker callback: an exception from handling is logged here instead of escaping into the
		/// work dispatcher.
		/// </summary>
		private void OnWorkMessage(Message a)
		{
			try
			{
				this.HandleMessage(a);
			}
			catch (Exception exc)
			{
				this.logger.Log(exc, "公有信息处理", ESBasic.Loggers.ErrorLevel.Standard);
			}
		}

		/// <summary>
		/// Executes messages addressed to this node, one branch per message type; any type not
		/// listed here is ignored.
		/// </summary>
		private void HandleMessage(Message a)
		{
			MessageContext localData = new MessageContext();
			localData.Dispatcher = this;
			localData.Message = a;
			bool flag = localData.Message.Header.MessageType == this.messageTypes.InformationBySend || localData.Message.Header.MessageType == this.messageTypes.InformationByPost;
			if (flag)
			{
				// Plain information is parsed and passed straight to the request handler with its
				// information type and content.
				BinaryInformationContract bic = this.messageSerializer.ParseBody<BinaryInformationContract>(localData.Message);
				this.requestHandler.HandleInformation(localData.Message.Header.UserID, bic.InformationType, bic.Content);
				return;
			}
			bool flag2 = localData.Message.Header.MessageType == this.messageTypes.BlobInformation || localData.Message.Header.MessageType == this.messageTypes.BlobByRapidEngine;
			if (flag2)
			{
				BlobFragmentContract bfc = this.messageSerializer.ParseBody<BlobFragmentContract>(localData.Message);
				// AddFragment returns null until the final fragment of a blob arrives, so nothing
				// is delivered for intermediate fragments.
				Envelope informationMessage = this.blobAssembler.AddFragment(localData.Message.Header.UserID, localData.Message.Header.DestUserID, bfc);
				bool flag3 = informationMessage != null;
				if (flag3)
				{
					bool flag4 = localData.Message.Header.MessageType == this.messageTypes.BlobInformation;
					if (flag4)
					{
						// For BlobInformation, the assembled envelope's GetRetryCount value is
						// passed where the other branches pass the information type.
						this.requestHandler.HandleInformation(localData.Message.Header.UserID, informationMessage.GetRetryCount(), informationMessage.GetPayload());
					}
					else
					{
						bool flag5 = this.messageReceived != null;
						if (flag5)
						{
							// The RapidEngine payload is a serialized BlobAndTagContract, built by
							// SendBlobByRapidEngine, and is only deserialized when someone
							// subscribes to MessageReceived.
							BlobAndTagContract bat = Serializer.GetInstance().Deserialize<BlobAndTagContract>(informationMessage.GetPayload(), 0);
							this.messageReceived(localData.Message.Header.UserID, informationMessage.GetRetryCount(), bat.Message, bat.Tag);
						}
					}
				}
				return;
			}
			// A blob query is assembled like other blobs; when complete, the handler's result goes
			// back to the sender as fragments.
			bool flag6 = localData.Message.Header.MessageType == this.messageTypes.BlobQuery;
			if (flag6)
			{
				RequestContext localData2 = new RequestContext();
				localData2.Context = localData;
				BlobFragmentContract bfcInfo = this.messageSerializer.ParseBody<BlobFragmentContract>(localData2.Context.Message);
				localData2.AssembledBlob = this.blobAssembler.AddFragment(localData2.Context.Message.Header.UserID, localData2.Context.Message.Header.DestUserID, bfcInfo);
				bool flag7 = localData2.AssembledBlob != null;
				if (flag7)
				{
					// The context objects carry the sender, the assembled blob, the result bytes
					// and the original MessageID into the deferred delivery.
					BlobDeliveryContext localData3 = new BlobDeliveryContext();
					localData3.Request = localData2;
					localData3.Payload = this.requestHandler.HandleQuery(localData3.Request.Context.Message.Header.UserID, localData3.Request.AssembledBlob.GetRetryCount(), localData3.Request.AssembledBlob.GetPayload());
					localData3.MessageId = localData3.Request.Context.Message.Header.MessageID;
					// Delivery runs on the thread pool, so fragmenting and sending the result does
					// not hold up the worker thread.
					Task.Run(new Action(localData3.Deliver));
				}
				return;
			}
			bool flag8 = localData.Message.Header.MessageType == this.messageTypes.InformationNeedAck;
			if (flag8)
			{
				// The Ack goes out before the information is handled, so the sender is
				// acknowledged even if handling later throws.
				MessageHeader response = this.messageSerializer.CreateResponseHeader(localData.Message.Header);
				response.MessageType = this.messageTypes.Ack;
				Message rep = this.messageSerializer.CreateMessage<ContactMessage>(response, null);
				this.sender.SendMessage(true, rep, ActionTypeOnChannelIsBusy.Continue);
				BinaryInformationContract bic2 = this.messageSerializer.ParseBody<BinaryInformationContract>(localData.Message);
				this.requestHandler.HandleInformation(localData.Message.Header.UserID, bic2.InformationType, bic2.Content);
				return;
			}
			bool flag9 = localData.Message.Header.MessageType == this.messageTypes.Request;
			if (flag9)
			{
				MessageHeader response2 = this.messageSerializer.CreateResponseHeader(localData.Message.Header);
				response2.MessageType = this.messageTypes.Response;
				BinaryInformationContract bic3 = this.messageSerializer.ParseBody<BinaryInformationContract>(localData.Message);
				BinaryInformationContract resultBic = null;
				// The finally block sends a Response even when HandleQuery throws; in that case
				// the body is null and the exception still propagates to the caller, such as
				// OnWorkMessage, which logs it.
				try
				{
					byte[] resultContent = this.requestHandler.HandleQuery(localData.Message.Header.UserID, bic3.InformationType, bic3.Content);
					resultBic = new BinaryInformationContract(resultContent);
				}
				finally
				{
					Message rep3 = this.messageSerializer.CreateMessage<BinaryInformationContract>(response2, resultBic);
					this.sender.SendMessage(true, rep3, localData.Message.Header.UserID, ActionTypeOnChannelIsBusy.Continue);
				}
			}
		}

		/// <summary>
		/// Query results are always split into 1200-byte pieces of type BlobQueryResult, and the
		/// final piece is given the query's MessageID.
		/// </summary>
		private void SendBlobQueryResult(string a, int b, byte[] c, int d)
		{
			this.SendFragmented(a, b, c, 1200, this.messageTypes.BlobQueryResult, new int?(d));
		}

		/// <summary>
		/// A polling worker is present only after server-side initialization; then messages are
		/// queued, otherwise handled synchronously.
		/// </summary>
		private void DispatchMessage(Message a)
		{
			bool flag = this.pollingWorker != null;
			if (flag)
			{
				this.pollingWorker.AddWork(a);
			}
			else
			{
				this.HandleMessage(a);
			}
		}

		/// <summary>
		/// A destination that is empty or starts with a path separator
		/// (PathUtil.IsEmptyOrStartsWithSeparator) means this node; other destinations are relayed.
		/// The method returns a message only when an offline user's Request is answered by the
		/// content processor, and returns null for everything else.
		/// </summary>
		public Message ProcessMessage(Message a)
		{
			// Every message except Ack and blob fragments is also copied as an Envelope to the
			// information subscribers. Its body is parsed as a BinaryInformationContract whatever
			// the type, before the routing below.
			bool flag = this.informationHandler != null && a.Header.MessageType != this.messageTypes.Ack && a.Header.MessageType != this.messageTypes.BlobInformation && a.Header.MessageType != this.messageTypes.BlobByRapidEngine;
			if (flag)
			{
				BinaryInformationContract bic = this.messageSerializer.ParseBody<BinaryInformationContract>(a);
				Envelope informationMessage = new Envelope(a.Header.UserID, a.Header.DestUserID, bic.InformationType, bic.Content);
				this.informationHandler(informationMessage);
			}
			bool flag2 = a.Header.MessageType == this.messageTypes.InformationBySend || a.Header.MessageType == this.messageTypes.InformationByPost;
			if (flag2)
			{
				bool flag3 = PathUtil.IsEmptyOrStartsWithSeparator(a.Header.DestUserID);
				if (flag3)
				{
					this.DispatchMessage(a);
					return null;
				}
				// When the target is offline according to userManager, the content processor sees
				// the information first, and the message is still relayed afterwards.
				bool flag4 = !this.userManager.IsUserOnLine(a.Header.DestUserID) && this.GetContentProcessor() != null;
				if (flag4)
				{
					BinaryInformationContract bic2 = this.messageSerializer.ParseBody<BinaryInformationContract>(a);
					this.GetContentProcessor().ProcessInformation(a.Header.UserID, a.Header.DestUserID, bic2.InformationType, bic2.Content);
				}
				// Post-type information is relayed with the first SendMessage flag set, and
				// send-type information with it cleared.
				bool valuePush = a.Header.MessageType == this.messageTypes.InformationByPost;
				this.RelayMessage(a, valuePush, ActionTypeOnChannelIsBusy.Continue);
				return null;
			}
			bool flag5 = a.Header.MessageType == this.messageTypes.BlobInformation || a.Header.MessageType == this.messageTypes.BlobByRapidEngine || a.Header.MessageType == this.messageTypes.BlobQuery;
			if (flag5)
			{
				bool flag6 = PathUtil.IsEmptyOrStartsWithSeparator(a.Header.DestUserID);
				if (flag6)
				{
					this.DispatchMessage(a);
				}
				else
				{
					this.RelayMessage(a, true, ActionTypeOnChannelIsBusy.Continue);
				}
				return null;
			}
			bool flag7 = a.Header.MessageType == this.messageTypes.InformationNeedAck;
			if (flag7)
			{
				bool flag8 = PathUtil.IsEmptyOrStartsWithSeparator(a.Header.DestUserID);
				if (flag8)
				{
					this.DispatchMessage(a);
				}
				else
				{
					this.RelayMessage(a, true, ActionTypeOnChannelIsBusy.Continue);
				}
				return null;
			}
			// Responses and Acks addressed here complete waits or callbacks registered in the
			// response queue under the same MessageID.
			bool flag9 = a.Header.MessageType == this.messageTypes.Response;
			if (flag9)
			{
				bool flag10 = PathUtil.IsEmptyOrStartsWithSeparator(a.Header.DestUserID);
				if (flag10)
				{
					this.responseQueue.PushResponse(a);
				}
				else
				{
					this.RelayMessage(a, true, ActionTypeOnChannelIsBusy.Continue);
				}
				return null;
			}
			bool flag11 = a.Header.MessageType == this.messageTypes.Ack;
			if (flag11)
			{
				bool flag12 = PathUtil.IsEmptyOrStartsWithSeparator(a.Header.DestUserID);
				if (flag12)
				{
					this.responseQueue.PushResponse(a);
				}
				else
				{
					this.RelayMessage(a, true, ActionTypeOnChannelIsBusy.Continue);
				}
				return null;
			}
			bool flag13 = a.Header.MessageType == this.messageTypes.Request;
			if (flag13)
			{
				bool flag14 = PathUtil.IsEmptyOrStartsWithSeparator(a.Header.DestUserID);
				if (flag14)
				{
					this.DispatchMessage(a);
					return null;
				}
				// An offline target's request can be answered here by the content processor; a
				// null result falls through to ordinary relaying.
				bool flag15 = !this.userManager.IsUserOnLine(a.Header.DestUserID) && this.GetContentProcessor() != null;
				if (flag15)
				{
					BinaryInformationContract bic3 = this.messageSerializer.ParseBody<BinaryInformationContract>(a);
					byte[] resultContent = this.GetContentProcessor().ProcessQuery(a.Header.UserID, a.Header.DestUserID, bic3.InformationType, bic3.Content);
					bool flag16 = resultContent != null;
					if (flag16)
					{
						MessageHeader response = this.messageSerializer.CreateResponseHeader(a.Header);
						response.MessageType = this.messageTypes.Response;
						BinaryInformationContract resultBic = new BinaryInformationContract(resultContent);
						return this.messageSerializer.CreateMessage<BinaryInformationContract>(response, resultBic);
					}
				}
				this.RelayMessage(a, true, ActionTypeOnChannelIsBusy.Continue);
				return null;
			}
			// Client-time replies only ever complete a GetClientTime wait; they are never relayed.
			bool flag17 = a.Header.MessageType == this.messageTypes.GetClientTimeResponse;
			if (flag17)
			{
				this.responseQueue.PushResponse(a);
			}
			return null;
		}

		/// <summary>
		/// Online status here comes from userOnlineChecker, not userManager. An online target
		/// receives the message directly. For an offline target, blob fragments are dropped, and
		/// other messages go to relay subscribers as an Envelope if any exist.
		/// </summary>
		private void RelayMessage(Message a, bool b, ActionTypeOnChannelIsBusy c)
		{
			bool flag = this.userOnlineChecker.IsUserOnLine(a.Header.DestUserID);
			if (flag)
			{
				this.sender.SendMessage(b, a, a.Header.DestUserID, c);
				return;
			}
			bool flag2 = a.Header.MessageType == this.messageTypes.BlobByRapidEngine || a.Header.MessageType == this.messageTypes.BlobInformation || a.Header.MessageType == this.messageTypes.BlobQuery;
			if (flag2)
			{
				return;
			}
			BinaryInformationContract bic = this.messageSerializer.ParseBody<BinaryInformationContract>(a);
			Envelope informationMessage = new Envelope(a.Header.UserID, a.Header.DestUserID, bic.InformationType, bic.Content);
			bool flag3 = this.relayHandler != null;
			if (flag3)
			{
				this.relayHandler(informationMessage);
			}
		}

		/// <summary>
		/// Packs the bytes with the tag into one BlobAndTagContract before fragmenting, so the
		/// receiver can recover both after reassembly.
		/// </summary>
		internal void SendBlobByRapidEngine(string a, int b, byte[] c, string d, int e)
		{
			BlobAndTagContract contract = new BlobAndTagContract(c, d);
			byte[] messageBytes = Serializer.GetInstance().Serialize<BlobAndTagContract>(contract);
			this.SendFragmented(a, b, messageBytes, e, this.messageTypes.BlobByRapidEngine, null);
		}

		public void Send(string a, int b, byte[] c)
		{
			Message req = this.messageSerializer.CreateMessage<BinaryInformationContract>(Resources.ResourceStringDecoder.DecodeResourceString(23612), this.messageTypes.InformationBySend, new BinaryInformationContract(b, c), a);
			this.sender.SendMessage(false, req, a, ActionTypeOnChannelIsBusy.Continue);
		}

		/// <summary>
		/// Throws if the target is offline. Otherwise it sends, then blocks in PickupResponse until
		/// an Ack with this message's MessageID is pushed by ProcessMessage.
		/// </summary>
		public void SendWithAck(string a, int b, byte[] c)
		{
			bool flag = !this.userManager.IsUserOnLine(a);
			if (flag)
			{
				throw new Exception(string.Format("用户{0}不在线。", a));
			}
			Message req = this.messageSerializer.CreateMessage<BinaryInformationContract>(Resources.ResourceStringDecoder.DecodeResourceString(23612), this.messageTypes.InformationNeedAck, new BinaryInformationContract(b, c), a);
			this.sender.SendMessage(false, req, a, ActionTypeOnChannelIsBusy.Continue);
			this.responseQueue.PickupResponse(this.messageTypes.Ack, req.Header.MessageID);
		}

		/// <summary>
		/// The callback is registered before sending, so an Ack that arrives quickly still finds
		/// it. The handler receives true only when the queue reports no exception.
		/// </summary>
		public void SendWithAckCallback(string a, int b, byte[] c, ResultHandler handler, object state)
		{
			bool flag = !this.userManager.IsUserOnLine(a);
			if (flag)
			{
				throw new Exception(string.Format("用户{0}不在线。", a));
			}
			Message req = this.messageSerializer.CreateMessage<BinaryInformationContract>(Resources.ResourceStringDecoder.DecodeResourceString(23612), this.messageTypes.InformationNeedAck, new BinaryInformationContract(b, c), a);
			this.responseQueue.RegisterCallback(this.messageTypes.Ack, req.Header.MessageID, delegate(Exception ex, Message r, object st)
			{
				CallbackState<ResultHandler> rdata = (CallbackState<ResultHandler>)st;
				bool flag3 = rdata.GetStore() != null;
				if (flag3)
				{
					rdata.GetStore()(ex == null, rdata.GetTag());
				}
			}, new CallbackState<ResultHandler>(handler, state));
			this.sender.SendMessage(false, req, a, ActionTypeOnChannelIsBusy.Continue);
		}

		/// <summary>
		/// With waitAck the message goes as InformationByPost, otherwise as InformationBySend; the
		/// bool result is whatever SendMessage returns.
		/// </summary>
		public bool Send(string a, int b, byte[] c, bool waitAck, ActionTypeOnChannelIsBusy action)
		{
			int msgType = this.messageTypes.InformationBySend;
			if (waitAck)
			{
				msgType = this.messageTypes.InformationByPost;
			}
			Message req = this.messageSerializer.CreateMessage<BinaryInformationContract>(Resources.ResourceStringDecoder.DecodeResourceString(23612), msgType, new BinaryInformationContract(b, c), a);
			return this.sender.SendMessage(waitAck, req, a, action);
		}

		/// <summary>
		/// Builds an InformationBySend message with e as the first CreateMessage argument and
		/// leaves the delivery to the sender's SendWithHandler.
		/// </summary>
		public bool SendInformation(string a, int b, byte[] c, string d, string e, int f, bool g)
		{
			Message message = this.messageSerializer.CreateMessage<BinaryInformationContract>(e, this.messageTypes.InformationBySend, new BinaryInformationContract(b, c), a);
			return this.sender.SendWithHandler(message, a, d, f, g);
		}

		/// <summary>
		/// Blocks until the Response with the same MessageID arrives. A Response whose body parses
		/// to null, as sent when the remote handler threw, becomes a ChannelException here.
		/// </summary>
		public byte[] RequestWithResponse(string a, int b, byte[] c)
		{
			bool flag = !this.userManager.IsUserOnLine(a);
			if (flag)
			{
				throw new Exception(string.Format("用户{0}不在线。", a));
			}
			Message req = this.messageSerializer.CreateMessage<BinaryInformationContract>(Resources.ResourceStringDecoder.DecodeResourceString(23612), this.messageTypes.Request, new BinaryInformationContract(b, c), a);
			this.sender.SendMessage(false, req, a, ActionTypeOnChannelIsBusy.Continue);
			Message response = this.responseQueue.PickupResponse(this.messageTypes.Response, req.Header.MessageID);
			BinaryInformationContract resBic = this.messageSerializer.ParseBody<BinaryInformationContract>(response);
			bool flag3 = resBic == null;
			if (flag3)
			{
				string text = string.Format("用户:{0} 的公有信息类型:{1} 没有返回结果。对方是否关掉了公有信息通讯的线路？", a, b);
				throw new ChannelException(text);
			}
			return resBic.Content;
		}

		public void RequestWithCallback(string a, int b, byte[] c, CallbackHandler callback, object state)
		{
			bool flag = !this.userManager.IsUserOnLine(a);
			if (flag)
			{
				throw new Exception(string.Format("用户{0}不在线。", a));
			}
			Message req = this.messageSerializer.CreateMessage<BinaryInformationContract>(Resources.ResourceStringDecoder.DecodeResourceString(23612), this.messageTypes.Request, new BinaryInformationContract(b, c), a);
			// On success the response body is unpacked. A null body becomes a ChannelException, so
			// the callback gets either data or an error.
			this.responseQueue.RegisterCallback(this.messageTypes.Response, req.Header.MessageID, delegate(Exception ex, Message r, object st)
			{
				CallbackState<CallbackHandler> rdata = (CallbackState<CallbackHandler>)st;
				byte[] data = null;
				bool flag3 = ex == null;
				if (flag3)
				{
					BinaryInformationContract resBic = this.messageSerializer.ParseBody<BinaryInformationContract>(r);
					bool flag4 = resBic == null;
					if (flag4)
					{
						ex = new ChannelException("没有返回值。");
					}
					else
					{
						data = resBic.Content;
					}
				}
				bool flag5 = rdata.GetStore() != null;
				if (flag5)
				{
					rdata.GetStore()(ex, data, rdata.GetTag());
				}
			}, new CallbackState<CallbackHandler>(callback, state));
			this.sender.SendMessage(false, req, a, ActionTypeOnChannelIsBusy.Continue);
		}

		/// <summary>
		/// Returns null without sending when the user is offline; otherwise it blocks for the reply
		/// that ProcessMessage pushes into the response queue.
		/// </summary>
		public DateTime? GetClientTime(string a)
		{
			bool flag = !this.userManager.IsUserOnLine(a);
			DateTime? result;
			if (flag)
			{
				result = null;
			}
			else
			{
				Message req = this.messageSerializer.CreateMessage<ContactMessage>(Resources.ResourceStringDecoder.DecodeResourceString(23612), this.messageTypes.GetClientTimeRequest, null, a);
				this.sender.SendMessage(false, req, a, ActionTypeOnChannelIsBusy.Continue);
				Message response = this.responseQueue.PickupResponse(this.messageTypes.GetClientTimeResponse, req.Header.MessageID);
				ResGetTimeContract resBic = this.messageSerializer.ParseBody<ResGetTimeContract>(response);
				result = new DateTime?(resBic.Time);
			}
			return result;
		}

		public void SendBlob(string a, int b, byte[] c, int d)
		{
			this.SendFragmented(a, b, c, d, this.messageTypes.BlobInformation, null);
		}

		/// <summary>
		/// Null or empty data, a null target, or an offline target makes this return silently; only
		/// after those checks does a fragment size of zero throw. Each call gets a new blob number
		/// from blobTransNo.
		/// </summary>
		public void SendFragmented(string a, int b, byte[] c, int d, int msgType, int? mid = null)
		{
			bool flag = c == null || c.Length == 0;
			if (!flag)
			{
				bool flag2 = a == null;
				if (!flag2)
				{
					bool flag3 = !this.userOnlineChecker.IsUserOnLine(a);
					if (!flag3)
					{
						bool flag4 = d == 0;
						if (flag4)
						{
							throw new ArgumentException("每段长度不能为0。");
						}
						int blobTransNo = Interlocked.Increment(ref this.blobTransNo);
						// Ceiling division: 2500 bytes in 1200-byte pieces gives 2 with a
						// remainder of 100, so count becomes 3.
						int count = c.Length / d;
						bool flag5 = c.Length % d > 0;
						if (flag5)
						{
							count++;
						}
						for (int i = 0; i < count; i++)
						{
							byte[] data = null;
							// All fragments but the last are full size; in the 2500-byte example
							// the last gets 2500 - 2*1200 = 100 bytes.
							bool flag6 = i < count - 1;
							if (flag6)
							{
								data = new byte[d];
							}
							else
							{
								data = new byte[c.Length - i * d];
							}
							Buffer.BlockCopy(c, i * d, data, 0, data.Length);
							// The fragment carries the blob number, type, index and a final flag;
							// the receiving assembler uses the final flag to know when to produce
							// the envelope.
							BlobFragmentContract fragmentInfo = new BlobFragmentContract(blobTransNo, b, i, data, i == count - 1);
							Message req = this.messageSerializer.CreateMessage<BlobFragmentContract>(Resources.ResourceStringDecoder.DecodeResourceString(23612), msgType, fragmentInfo, a);
							// Only the final fragment takes the supplied MessageID, which
							// SendBlobQueryResult sets to the original query's id.
							bool flag7 = i == count - 1 && mid != null;
							if (flag7)
							{
								req.Header.MessageID = mid.Value;
							}
							this.sender.SendMessage(false, req, a, ActionTypeOnChannelIsBusy.Continue);
						}
					}
				}
			}
		}

		/// <summary>
		/// Holds partial blobs per user until the final fragment arrives; entries are removed when
		/// that user disconnects.
		/// </summary>
		private BlobAssembler blobAssembler;

		/// <summary>
		/// Created in Initialize; it matches incoming Responses, Acks and client-time replies to
		/// waits and callbacks by MessageID.
		/// </summary>
		private IResponseQueue responseQueue;

		/// <summary>
		/// Replaced only through the compare-and-swap loops, never assigned directly.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CbGeneric<Envelope> informationHandler;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CbGeneric<Envelope> relayHandler;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CbGeneric<string, int, byte[], string> messageReceived;

		/// <summary>
		/// Optional; when null, messages for offline targets skip the content processor and are
		/// simply relayed.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IContentProcessor contentProcessor;

		private MessageCodec messageSerializer;

		private IChannelHandler sender;

		private CustomizeMessageTypeRoom messageTypes;

		private IConnectionHost requestHandler;

		private IUserManager userManager;

		private int nodeId;

		private IConnectionManager userOnlineChecker;

		private int channelId;

		protected ESBasic.Loggers.IAgileLogger logger = null;

		/// <summary>
		/// Null unless Initialize ran on the server side; DispatchMessage checks it to pick queued
		/// or inline handling.
		/// </summary>
		private WorkDispatcher pollingWorker;

		/// <summary>
		/// Incremented atomically, so concurrent SendFragmented calls get distinct blob numbers.
		/// </summary>
		private int blobTransNo;

		private sealed class MessageContext
		{
			public MessageDispatcher Dispatcher;

			public Message Message;
		}

		private sealed class RequestContext
		{
			public Envelope AssembledBlob;

			public MessageDispatcher.MessageContext Context;
		}

		private sealed class BlobDeliveryContext
		{
			public byte[] Payload;

			public int MessageId;

			public MessageDispatcher.RequestContext Request;

			/// <summary>
			/// Sends the query result back to the querying user, using the assembled blob's
			/// GetRetryCount value as the type and the original MessageID for the final fragment.
			/// </summary>
			internal void Deliver()
			{
				this.Request.Context.Dispatcher.SendBlobQueryResult(this.Request.Context.Message.Header.UserID, this.Request.AssembledBlob.GetRetryCount(), this.Payload, this.MessageId);
			}
		}
	}
}
