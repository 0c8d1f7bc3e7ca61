/*
 * Holds a message's id, payload and timestamp together with an attempt counter that can only be
 * read or raised by one.
 */
using System;

namespace Records
{
    class MessageRecord
    {
        private DateTime createdTime;
        private ulong messageId;
        private byte[] payload;
        private DateTime timestamp;
        private int attempts;

        public ulong GetMessageId()
        {
            return this.messageId;
        }

        public byte[] GetPayload()
        {
            // Returns the stored array itself, so any change a caller makes to it also changes the
            // record.
            return this.payload;
        }

        public DateTime GetTimestamp()
        {
            return this.timestamp;
        }

        public int GetAttempts()
        {
            return this.attempts;
        }

        public void IncrementAttempts()
        {
            this.attempts++;
        }
    }
}
