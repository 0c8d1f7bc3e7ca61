using System;
using SOLTADEX.Communication.Basic;
using Encoding2;

namespace Cloning
{
    /// <summary>
    /// A cloneable message header that also reports a connection kind.
    /// </summary>
    interface IParseResult : MessageHeader, ICloneable
    {
        ConnectionKind GetConnectionKind();
    }
}
