/*
 * Chooses the parser by connection mode: Binary casts the payload to BinaryCodec for a
 * BinaryDatagramParser, and every other mode casts it to MessageCodec for a DatagramParser,
 * passing the same length limit and token.
 */
using JaJUjsZC8p47OPFkhvN;
using Packets;
using Dt6SZSWf2FBuh1OLPRg;
using SOLTADEX.Communication.Basic;
using SNLNKFWxcqLXw2537t2;
using hlObT5Zg6BDaOQ67xfn;

namespace Messaging
{
    internal static class MessageFactory
    {
        

			 public static ParseResult Create(ConnectionMode type, Payload payload, int maxLength, string token)
        {
			bool useBinary = type == ConnectionMode.Binary;
			ParseResult vue;
			if (useBinary)
			{
				vue = new BinaryDatagramParser((BinaryCodec)payload, maxLength, token);
			}
			else
			{
				vue = new DatagramParser((MessageCodec)payload, maxLength, token);
			}
			return vue;
		}
    }
}
