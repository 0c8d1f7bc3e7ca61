/*
 * Turns a received datagram into a ParseOutcome: null data gives null, data longer than _maxLength
 * gives TooLong, text the codec rejects gives InvalidFormat, and a null decode gives DecodeFailed.
 * Otherwise the decoded message, raw text and sender are wrapped in a ReceiveContext.
 */
using System.Net;
using JaJUjsZC8p47OPFkhvN;
using VOm0KmZM0S6yWKAyVmZ;
using SOLTADEX.Communication.Basic;
using kZ3DbUZAuvkMq9PHFak;
using YAkNZUWU99LuPcALpKi;
using W2QdXh53V5nU6c4Ri0N;
using SNLNKFWxcqLXw2537t2;

namespace Packets
{
    internal class DatagramParser : ParseResult
    {
		private MessageCodec _codec;

		private int _maxLength;

		private string _token;

        

			public ParseOutcome ParseDatagram(IPEndPoint remoteEndPoint, byte[] data)
        {
			ParseOutcome vue;
			if (data == null)
			{
				vue = null;
			}
			else
			{
				// A datagram exactly _maxLength bytes long is still accepted, and the limit is
				// checked on bytes before any text decoding.
				if (data.Length <= _maxLength)
				{
					string text = _codec.GetString(data, 0, data.Length);
					bool flag2 = !_codec.IsValid(text);
					if (flag2)
					{
						vue = new ParseOutcome(remoteEndPoint, ParseError.InvalidFormat);
					}
					else
					{
						DecodedMessage decoded = _codec.Decode(text);
						bool flag3 = decoded == null;
						if (flag3)
						{
							vue = new ParseOutcome(remoteEndPoint, ParseError.DecodeFailed);
						}
						else
						{
							ReceiveContext e = new ReceiveContext(decoded, text, remoteEndPoint);
							vue = new ParseOutcome(remoteEndPoint, (Message)e);
						}
					}
				}
				else
				{
					vue = new ParseOutcome(remoteEndPoint, ParseError.TooLong);
				}
			}
			return vue;
		}
    }
}
