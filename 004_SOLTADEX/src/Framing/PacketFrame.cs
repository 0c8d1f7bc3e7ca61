using System;
using System.Text;

using System.Net.Sockets;
using System.Security.Cryptography;

using ESBasic;


using System.Runtime.CompilerServices;
namespace Framing
{
     /// <summary>
     /// Wire layout is eight 32-bit integers in declaration order (32 bytes), then PayloadLength
     /// payload bytes. The integers use BitConverter's host byte order, so both ends must share it.
     /// </summary>
     class PacketFrame
     {
          public int Version;

          public int Flags;

          public int Kind;

          public int Checksum;

          public int Offset;

          public int Timestamp;

          public int Extra;

          public int PayloadLength;

          public byte[] Payload;

          [MethodImpl(MethodImplOptions.NoInlining)]
          public static PacketFrame Parse(byte[] buffer, int startIndex)
          {
               int offset = startIndex;
               PacketFrame frame = new PacketFrame();
               frame.Version = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               frame.Flags = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               frame.Kind = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               frame.Checksum = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               frame.Offset = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               frame.Timestamp = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               frame.Extra = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               frame.PayloadLength = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               // Subtracting avoids overflow in offset plus length. For example, a 50-byte buffer
               // parsed from index 0 leaves offset 32 and allows at most 18 payload bytes.
               // Negative lengths are rejected as well.
               if (frame.PayloadLength < 0 || frame.PayloadLength > buffer.Length - offset)
               {
                    throw new ArgumentOutOfRangeException(nameof(buffer), "Payload length exceeds the available data.");
               }
               frame.Payload = new byte[frame.PayloadLength];
               Buffer.BlockCopy(buffer, offset, frame.Payload, 0, frame.PayloadLength);
               return frame;
          }

          [MethodImpl(MethodImplOptions.NoInlining)]
          public byte[] ToBytes()
          {
               // The array holds 32 header bytes plus the payload, so 10 payload bytes give 42. A
               // null Payload throws here.
               byte[] result = new byte[32 + Payload.Length];
               int offset = 0;
               Buffer.BlockCopy(BitConverter.GetBytes(Version), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Flags), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Kind), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Checksum), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Offset), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Timestamp), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Extra), 0, result, offset, 4);
               offset += 4;
               // This is written from the field, not from Payload.Length. Parse reads it back as
               // the payload size, so the two must agree.
               Buffer.BlockCopy(BitConverter.GetBytes(PayloadLength), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(Payload, 0, result, offset, Payload.Length);
               return result;
          }
     }
}
