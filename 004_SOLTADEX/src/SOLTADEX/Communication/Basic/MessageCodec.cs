using System.Threading;

namespace SOLTADEX.Communication.Basic
{
	/// <summary>
	/// The contract codec both engines hand their messages to: it builds a message from a contract and
	/// reads the contract back from a message's body.
	/// </summary>
	internal abstract class MessageCodec
	{
		private static int lastMessageID;

		public abstract Message CreateMessage<T>(string userID, int messageType, T body, string destUserID, int messageID);

		public abstract T ParseBody<T>(Message message);

		/// <summary>
		/// Gives the message the next message ID; a response carries the request's ID back.
		/// </summary>
		public Message CreateMessage<T>(string userID, int messageType, T body, string destUserID)
		{
			return this.CreateMessage<T>(userID, messageType, body, destUserID, Interlocked.Increment(ref lastMessageID));
		}

		public Message CreateMessage<T>(string userID, int messageType, T body)
		{
			return this.CreateMessage<T>(userID, messageType, body, null);
		}

		/// <summary>
		/// A message with no body.
		/// </summary>
		public Message CreateMessage(string userID, int messageType)
		{
			return this.CreateMessage<byte[]>(userID, messageType, null);
		}

		public Message CreateMessage<T>(MessageHeader header, T body)
		{
			return this.CreateMessage<T>(header.UserID, header.MessageType, body, header.DestUserID, header.MessageID);
		}

		/// <summary>
		/// A copy of the request's header addressed back to its sender, with the same message ID; the
		/// caller sets the response's message type.
		/// </summary>
		public MessageHeader CreateResponseHeader(MessageHeader request)
		{
			MessageHeader response = (MessageHeader)request.Clone();
			response.UserID = request.DestUserID;
			response.DestUserID = request.UserID;
			return response;
		}
	}
}
