using System;
using ChatMessages;
using Encoding2;

namespace Cloning
{
    /// <summary>
    /// A cloneable message header that also reports a connection kind.
    /// </summary>
    interface IParseResult : IMessageHeader, ICloneable
    {
        ConnectionKind GetConnectionKind();
    }
}
