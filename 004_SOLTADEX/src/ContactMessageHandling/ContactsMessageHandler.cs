/*
 * Routes incoming messages whose type belongs to the contacts room to a contacts client. Each
 * matching type is deserialized into its contract and raised as a client event, while blob
 * broadcasts are fed fragment by fragment to an assembler. The room, codec and client must be set
 * through the setters before CanProcess or ProcessMessage run, since both use them directly.
 * ProcessMessage returns null on every path, so no reply message is produced.
 */
using System;
using System.Runtime.CompilerServices;
using SOLTADEX.Communication.Basic;
using AB27K3HI5iSx2A42etB;
using H0IT07PttxluCKhXbZc;
using KRenudlUR41nP4GXlDv;
using Contacts.Client;
using Localization;
using Messaging;
using Naming;
using PropertySerialization;

namespace ContactMessageHandling
{
    internal class ContactsMessageHandler : IMessageHandler
    {
        /// <summary>
        /// ProcessMessage treats a non-null result from AddFragment as a finished payload and a
        /// null result as still pending.
        /// </summary>
        private BlobAssembler blobAssembler;
        private SOLTADEX.Communication.Plus.Application.Contacts.ContactsMessageTypeRoom contactsRoom;
        private MessageCodec messageSerializer;
        private ContactsClient contactsClient;

        public void SetContactsRoom(SOLTADEX.Communication.Plus.Application.Contacts.ContactsMessageTypeRoom room) => contactsRoom = room;

        /// <summary>
        /// Set message Formatter.
        /// </summary>
        public void SetMessageDeserializer(MessageCodec serializer) => messageSerializer = serializer;

        public void SetContactNotifier(ContactsClient client) => contactsClient = client;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanProcess(int messageType) => contactsRoom.Contains(messageType);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Message ProcessMessage(Message message)
        {
            // Message types are checked in order: connected, offline, server broadcast, blob
            // broadcast. The first match handles the message and returns.
            bool isConnected = message.Header.MessageType == contactsRoom.ContactsConnectedNotify; 

            if (isConnected) 
            {
                SOLTADEX.Communication.Plus.Application.Contacts.UserContract connectedUser = messageSerializer.Deserialize<SOLTADEX.Communication.Plus.Application.Contacts.UserContract>(message);

                contactsClient.RaiseTextReceived(connectedUser.UserID); 
                return null;
            } 

            bool isOffline = message.Header.MessageType == contactsRoom.ContactsOfflineNotify; 

            if (isOffline) 
            {
                SOLTADEX.Communication.Plus.Application.Contacts.UserContract offlineUser = messageSerializer.Deserialize<SOLTADEX.Communication.Plus.Application.Contacts.UserContract>(message);

                contactsClient.RaiseStatusChanged(offlineUser.UserID);
                return null;
            } 

            bool isServerBroadcast = message.Header.MessageType == contactsRoom.BroadcastByServer; 

            if (isServerBroadcast) 
            {
                SOLTADEX.Communication.Plus.Application.Contacts.BroadcastContract broadcast = messageSerializer.Deserialize<SOLTADEX.Communication.Plus.Application.Contacts.BroadcastContract>(message);
                string broadcasterID = message.Header.UserID;

                // The sender ID becomes null when it equals a string read from the embedded
                // resources, so the client receives such broadcasts with no sender.
                if (message.Header.UserID == ResourceCipher.ReadEmbeddedString(23612)) 
                {
                    broadcasterID = null;
                } 

                contactsClient.RaiseBroadcastReceived(broadcasterID, broadcast.GroupID, broadcast.InformationType, broadcast.Content, broadcast.Tag);

                return null;
            } 

            bool isBlobBroadcast = message.Header.MessageType == contactsRoom.BroadcastBlob; 

            if (isBlobBroadcast) 
            {
                string senderID = message.Header.UserID;

                // An empty sender ID, or one that begins with a separator, is passed to the event
                // as null. The raw header ID still keys the fragment in AddFragment below.
                if (PathUtil.IsEmptyOrStartsWithSeparator(message.Header.UserID)) 
                {
                    senderID = null;
                } 

                string destUserID = message.Header.DestUserID;
                SOLTADEX.Communication.Plus.Application.BlobFragmentContract fragment = messageSerializer.Deserialize<SOLTADEX.Communication.Plus.Application.BlobFragmentContract>(message);
                Envelope assembled = blobAssembler.AddFragment(message.Header.UserID, message.Header.DestUserID, fragment);

                if (assembled != null) 
                {
                    // The assembled payload is deserialized from offset 0 with the shared
                    // Serializer instance, not the message codec.
                    SOLTADEX.Communication.Plus.Application.BlobAndTagContract blobAndTag = Serializer.GetInstance().Deserialize<SOLTADEX.Communication.Plus.Application.BlobAndTagContract>(assembled.GetPayload(), 0);

                    // Reuses the broadcast event, passing the destination ID in the group slot and
                    // the envelope's retry count in the information-type slot.
                    contactsClient.RaiseBroadcastReceived(senderID, destUserID, assembled.GetRetryCount(), blobAndTag.Message, blobAndTag.Tag);
                } 

                return null;
            } 

            // Types in the room that none of the branches above handle fall through to here and
            // are ignored.
            return null;
        }
    }
}
