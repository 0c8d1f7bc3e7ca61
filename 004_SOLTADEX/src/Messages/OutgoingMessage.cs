using System;
using System.Text;
using System.Net.Sockets;
using System.Security.Cryptography;
using ESBasic;


using System.Runtime.CompilerServices;
namespace Messages
{
     /// <summary>
     /// Fixed 44-byte layout with no payload: eleven 32-bit integers in declaration order, from
     /// Code at byte 0 to Span at byte 40. Each uses BitConverter's host byte order.
     /// </summary>
     class OutgoingMessage
     {
          public int Code;

          public int Revision;

          public int Stride;

          public int Width;

          public int Height;

          public int Depth;

          public int Scale;

          public int Bias;

          public int Limit;

          public int Marker;

          public int Span;

          [MethodImpl(MethodImplOptions.NoInlining)]
          public static OutgoingMessage Parse(byte[] buffer, int startIndex)
          {
               // Each field starts four bytes past the previous one. BitConverter throws if fewer
               // than four bytes remain at offset, so a short buffer fails partway and no message
               // is returned.
               int offset = startIndex;
               OutgoingMessage message = new OutgoingMessage();
               message.Code = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               message.Revision = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               message.Stride = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               message.Width = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               message.Height = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               message.Depth = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               message.Scale = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               message.Bias = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               message.Limit = BitConverter.ToInt32(buffer, offset);
               offset += 4;
               message.Marker = BitConverter.ToInt32(buffer, offset);
               return message;
          }

          [MethodImpl(MethodImplOptions.NoInlining)]
          public byte[] ToBytes()
          {
               // 11 fields × 4 bytes = 44. Adding a field means growing this size and putting its
               // read at the same position in Parse.
               byte[] result = new byte[44];
               int offset = 0;
               Buffer.BlockCopy(BitConverter.GetBytes(Code), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Revision), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Stride), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Width), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Height), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Depth), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Scale), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Bias), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Limit), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Marker), 0, result, offset, 4);
               offset += 4;
               Buffer.BlockCopy(BitConverter.GetBytes(Span), 0, result, offset, 4);
               return result;
          }
     }
}
