using System;

namespace Common.Support
{
    /// <summary>
    /// 带时间戳的字节数据。
    /// </summary>
    internal class TimestampedBuffer
    {
        /// <summary>
        /// Plain holder with no checks. Payload stays null and Timestamp stays DateTime.MinValue
        /// until a caller assigns them.
        /// </summary>
        public byte[] Payload;      //字节流。
        public DateTime Timestamp;   //时间戳。
    }
}
