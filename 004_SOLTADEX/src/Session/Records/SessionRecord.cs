/*
 * Holds a session id, payload bytes, creation and last-seen times and a send counter; only the
 * counter can be changed, through IncrementSendCount.
 */
using System;

namespace Session.Records
{
    class SessionRecord
    {
        private DateTime createdTime;
        private ulong sessionId;
        private byte[] payload;
        private DateTime lastSeen;
        private int sendCount;

        public ulong GetSessionId()
        {
            return sessionId;
        }

        /// <summary>
        /// Returns the stored array itself, so edits made by a caller change the record.
        /// </summary>
        public byte[] GetPayload()
        {
            return payload;
        }

        public DateTime GetLastSeen()
        {
            return lastSeen;
        }

        public int GetSendCount()
        {
            return sendCount;
        }

        public void IncrementSendCount()
        {
            sendCount++;
        }
    }
}
