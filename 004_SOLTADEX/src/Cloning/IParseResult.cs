/*
 * A cloneable message header that also reports its connection kind.
 */
using System;
using SOLTADEX.Communication.Basic;

namespace Messages
{
    interface IParseResult : MessageHeader, ICloneable
    {
        ConnectionKind GetConnectionKind();
    }
}
