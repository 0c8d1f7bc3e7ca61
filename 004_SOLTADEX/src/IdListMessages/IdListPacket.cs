/*
 * Encodes a source id, a target id and a list of ids as a flat record. The source id sits at
 * position 0, the target id at 8, a 4-byte count at 16, and each id takes 8 bytes from position
 * 20, all in BitConverter byte order. GetSize gives the room that WriteTo fills, and Deserialize
 * reads back the same layout.
 */
namespace IdListMessages
{
    using System;
    using System.Text;
    using ESBasic;

    internal partial class IdListPacket : Messages.IPayload
    {
        public IdListPacket(ulong sourceId, ulong targetId, ulong[] ids)
        {
            this.sourceId = sourceId;
            this.targetId = targetId;
            this.ids = ids;
        }

        private ulong sourceId;

        private ulong targetId;

        private ulong[] ids;

        public ulong GetSourceId() => sourceId;
        public void SetSourceId(ulong value) => sourceId = value;

        public ulong GetTargetId() => targetId;
        public void SetTargetId(ulong value) => targetId = value;

        public ulong[] GetIds() => ids;
        public void SetIds(ulong[] value) => ids = value;

        public int GetSize()
        {
            // Each id takes 8 bytes, plus 16 for the two ids and 4 for the count, so three ids
            // need 44 bytes.
            return ids.Length * 8 + 16 + 4;
        }

        public void WriteTo(byte[] buffer, int offset)
        {
            byte[] sourceIdBytes = BitConverter.GetBytes(sourceId);
            System.Buffer.BlockCopy(sourceIdBytes, 0, buffer, offset, 8);
            byte[] targetIdBytes = BitConverter.GetBytes(targetId);
            System.Buffer.BlockCopy(targetIdBytes, 0, buffer, offset + 8, 8);
            byte[] countBytes = BitConverter.GetBytes(ids.Length);
            System.Buffer.BlockCopy(countBytes, 0, buffer, offset + 16, 4);
            for (int i = 0; i < ids.Length; i++)
            {
                byte[] idBytes = BitConverter.GetBytes(ids[i]);
                System.Buffer.BlockCopy(idBytes, 0, buffer, offset + 20 + 8 * i, 8);
            }
        }

        public static IdListPacket Deserialize(byte[] buffer, int offset, int length)
        {
            // h holds the source id and l the target id, in the order WriteTo writes them.
            ulong h = BitConverter.ToUInt64(buffer, offset);
            ulong l = BitConverter.ToUInt64(buffer, offset+8);
            int len = BitConverter.ToInt32(buffer, offset+16);
            // Rejects a negative count, or one that needs more bytes than remain after the 20-byte
            // prefix. With 60 bytes from offset, at most (60-20)/8 = 5 ids fit. Checking before
            // allocating keeps a corrupt count from creating a huge array or reading past the
            // buffer.
            if (len < 0 || len > (buffer.Length - offset - 20) / 8)
            {
                throw new ArgumentOutOfRangeException(nameof(buffer), "Id count does not match the packet size.");
            }
            ulong[] ids = new ulong[len];
            for (int i = 0; i < len; i++)
            {
                ids[i] = BitConverter.ToUInt64(buffer, offset + 20 + i * 8);
            }
            IdListPacket packet = new IdListPacket(h, l, ids);
            return packet;
        }
    }
}
