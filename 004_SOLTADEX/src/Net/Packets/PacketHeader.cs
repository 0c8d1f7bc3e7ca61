/*
 * Holds five integer packet-header fields and writes them into a fixed 24-byte block. The block is
 * a length prefix, then sequence number, session ID, flags, checksum and payload size, each taking
 * four bytes in that order.
 */
using System;

namespace Net.Packets
{
	internal class PacketHeader
	{
		private int sequenceNumber;
		private int sessionId;
		private int flags;
		private int checksum;
		private int payloadSize;

		public int GetSequenceNumber() => sequenceNumber;

		public void SetSequenceNumber(int value) => sequenceNumber = value;

		public int GetSessionId() => sessionId;

		public void SetSessionId(int value) => sessionId = value;

		public int GetFlags() => flags;

		public void SetFlags(int value) => flags = value;

		public int GetChecksum() => checksum;

		public void SetChecksum(int value) => checksum = value;

		public int GetPayloadSize() => payloadSize;

		public void SetPayloadSize(int value) => payloadSize = value;

		public byte[] ToBytes()
		{
			byte[] buffer = new byte[24];
			// The prefix counts only the bytes after itself: 24 - 4 = 20, so it stays the same
			// whatever the field values are.
			byte[] lengthBytes = BitConverter.GetBytes(buffer.Length - 4);
			byte[] sequenceBytes = BitConverter.GetBytes(GetSequenceNumber());
			byte[] sessionBytes = BitConverter.GetBytes(GetSessionId());
			byte[] flagsBytes = BitConverter.GetBytes(GetFlags());
			byte[] checksumBytes = BitConverter.GetBytes(GetChecksum());
			byte[] payloadSizeBytes = BitConverter.GetBytes(GetPayloadSize());

			// BitConverter uses the machine's byte order, so on little-endian hosts each field at
			// offsets 0, 4, 8, 12, 16 and 20 is stored least significant byte first.
			Buffer.BlockCopy(lengthBytes, 0, buffer, 0, 4);
			Buffer.BlockCopy(sequenceBytes, 0, buffer, 4, 4);
			Buffer.BlockCopy(sessionBytes, 0, buffer, 8, 4);
			Buffer.BlockCopy(flagsBytes, 0, buffer, 12, 4);
			Buffer.BlockCopy(checksumBytes, 0, buffer, 16, 4);
			Buffer.BlockCopy(payloadSizeBytes, 0, buffer, 20, 4);

			return buffer;
		}
	}
}
