/*
 * Turns incoming contact-related messages into events on a ContactsClient. The host asks
 * CanProcess whether a message type belongs to the contacts type set, then calls ProcessMessage,
 * which decodes the body with the codec and raises the matching event. ProcessMessage returns null
 * in every case, so no reply message is produced. The three setters must run first, or CanProcess
 * and ProcessMessage dereference null fields. Blob broadcasts arrive as fragments and are held in
 * one assembler for the handler's lifetime, so an event fires only once a fragment completes a
 * blob.
 */
using System;
using System.Linq;

namespace ContactMessaging
{
	internal class ContactsMessageHandler : SOLTADEX.Communication.Basic.IMessageHandler
	{
		/// <summary>
		/// Lives across calls so fragments from earlier messages wait here until the rest arrive.
		/// </summary>
		private SOLTADEX.Communication.Plus.Application.BlobAssembler blobFragmentAssembler = new SOLTADEX.Communication.Plus.Application.BlobAssembler();

		private SOLTADEX.Communication.Plus.Application.Contacts.ContactsMessageTypeRoom contactsMessageTypes;

		private SOLTADEX.Communication.Basic.MessageCodec contractExtractor;

		private ContactsClients.ContactsClient eventSink;

		public void SetContactsMessageTypes(SOLTADEX.Communication.Plus.Application.Contacts.ContactsMessageTypeRoom a)
		{
			contactsMessageTypes = a;
		}

		public void SetContractExtractor(SOLTADEX.Communication.Basic.MessageCodec a)
		{
			contractExtractor = a;
		}

		public void SetEventSink(ContactsClients.ContactsClient a)
		{
			eventSink = a;
		}

		public bool CanProcess(int a)
		{
			return contactsMessageTypes.Contains(a);
		}

		/// <summary>
		/// Message types not matched by any branch fall through and are ignored.
		/// </summary>
		public SOLTADEX.Communication.Basic.Message ProcessMessage(SOLTADEX.Communication.Basic.Message a)
		{
			if (a.Header.MessageType == contactsMessageTypes.ContactsConnectedNotify)
			{
				SOLTADEX.Communication.Plus.Application.Contacts.UserContract userContract = contractExtractor.ParseBody<SOLTADEX.Communication.Plus.Application.Contacts.UserContract>(a);
				eventSink.RaiseNotice(userContract.UserID);
				return null;
			}
			if (a.Header.MessageType == contactsMessageTypes.ContactsOfflineNotify)
			{
				SOLTADEX.Communication.Plus.Application.Contacts.UserContract userContract2 = contractExtractor.ParseBody<SOLTADEX.Communication.Plus.Application.Contacts.UserContract>(a);
				eventSink.RaiseStatusChanged(userContract2.UserID);
				return null;
			}
			if (a.Header.MessageType == contactsMessageTypes.BroadcastByServer)
			{
				SOLTADEX.Communication.Plus.Application.Contacts.BroadcastContract broadcastContract = contractExtractor.ParseBody<SOLTADEX.Communication.Plus.Application.Contacts.BroadcastContract>(a);
				// If the sender ID equals the decoded resource string, the broadcaster is reported
				// as null instead of that ID.
				string broadcasterID = (a.Header.UserID == Resources.ResourceStringDecoder.DecodeResourceString(23612)) ? null : a.Header.UserID;
				eventSink.RaiseBroadcastReceived(broadcasterID, broadcastContract.GroupID, broadcastContract.InformationType, broadcastContract.Content, broadcastContract.Tag);
				return null;
			}
			if (a.Header.MessageType == contactsMessageTypes.BroadcastBlob)
			{
				// A sender ID that is empty or starts with a separator is reported as null.
				string sourceUserID = Naming.PathUtil.IsEmptyOrStartsWithSeparator(a.Header.UserID) ? null : a.Header.UserID;
				string destUserID = a.Header.DestUserID;
				SOLTADEX.Communication.Plus.Application.BlobFragmentContract blobFragmentContract = contractExtractor.ParseBody<SOLTADEX.Communication.Plus.Application.BlobFragmentContract>(a);
				// The assembler is keyed on the raw header IDs, not on the nulled sourceUserID,
				// and returns null until the blob is complete.
				Messaging.Envelope blobFragmentResult = blobFragmentAssembler.AddFragment(a.Header.UserID, a.Header.DestUserID, blobFragmentContract);
				if (blobFragmentResult != null)
				{
					// The assembled payload is deserialized from offset 0 into the message and tag
					// contract.
					SOLTADEX.Communication.Plus.Application.BlobAndTagContract blobAndTagContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Communication.Plus.Application.BlobAndTagContract>(blobFragmentResult.GetPayload(), 0);
					eventSink.RaiseBroadcastReceived(sourceUserID, destUserID, blobFragmentResult.GetRetryCount(), blobAndTagContract.Message, blobAndTagContract.Tag);
				}
				return null;
			}
			return null;
		}
	}
}
