/*
 * Base for transformers that encode outbound and decode inbound messages only for selected message
 * types, leaving other messages as they are. Subclasses supply EncodeMessage and DecodeMessage.
 * ToWireMessage and FromWireMessage call these only when handling is switched on and IsHandled
 * accepts the header's type. The mode and its type list are set separately, and the list the
 * chosen mode reads must be set before messages flow.
 */
using System.Collections.Generic;

using Message = SOLTADEX.Communication.Basic.Message;
using IMessageTransformer = MessageTransform.IMessageTransformer;

namespace MessageHandling
{
    /// <summary>
    /// Only handle a certain categories or message type.
    /// </summary>
    internal abstract partial class TypeFilteredHandler : IMessageTransformer
    {
        /// <summary>
        /// Starts false, so nothing is encoded or decoded until SetBypassed(true) is called.
        /// </summary>
        private bool enabled;
        private IList<int> acceptedTypes;
        private IList<int> rejectedTypes;
        private Direction direction;

        /// <summary>
        /// Which types are handled: all of them, only the accepted list, or all but the rejected list.
        /// </summary>
        public enum Direction { All, Include, Exclude }

        protected abstract Message EncodeMessage(Message message);
        public Message ToWireMessage(Message message)
        {
            if (!enabled)
            {
                return message;
            }

            // The header is read without a null check, so the message must not be null once
            // handling is on.
            if (IsHandled(message.Header.MessageType))
            {
                return EncodeMessage(message);
            }
            return message;
        }

        protected abstract Message DecodeMessage(Message message);
        public Message FromWireMessage(Message message)
        {
            if (!enabled)
            {
                return message;
            }

            if (IsHandled(message.Header.MessageType))
            {
                return DecodeMessage(message);
            }
            return message;
        }

        private bool IsHandled(int messageType)
        {
            if (direction == Direction.All)
            {
                return true;
            }

            // In Include mode with accepted types {3, 7}, only 3 and 7 are handled, and an empty
            // list handles none.
            if (direction == Direction.Include)
            {
                foreach (int e in acceptedTypes)
                {
                    if (e == messageType)
                    {
                        return true;
                    }
                }
                return false;
            }

            // In Exclude mode with rejected types {3, 7}, type 7 gives false and type 5 gives
            // true, and an empty list handles all.
            foreach (int e in rejectedTypes)
            {
                if (e == messageType)
                {
                    return false;
                }
            }
            return true;
        }

        public bool GetBypassed()
        {
            return enabled;
        }
        /// <summary>
        /// Passing true turns handling on, and passing false makes both directions return the
        /// message as given.
        /// </summary>
        public void SetBypassed(bool value)
        {
            enabled = value;
        }
        /// <summary>
        /// The message types handled when only listed types are included.
        /// </summary>
        public void SetAcceptedTypes(IList<int> types)
        {
            acceptedTypes = types ?? new List<int>();
        }

        public Direction GetDirection()
        {
            return direction;
        }
        public void SetDirection(Direction value)
        {
            direction = value;
        }
        /// <summary>
        /// The message types left untouched when listed types are excluded.
        /// </summary>
        public void SetRejectedTypes(IList<int> types)
        {
            rejectedTypes = types ?? new List<int>();
        }
    }
}
