using System;
using System.Runtime.CompilerServices;

namespace PacketErrors
{
/// <summary>
/// Adds nothing to Exception; both constructors only forward to the base class.
/// </summary>
internal class ProtocolException : Exception
{
[MethodImpl(MethodImplOptions.NoInlining)]
public ProtocolException()
{
}

[MethodImpl(MethodImplOptions.NoInlining)]
public ProtocolException(string message) : base(message)
{
}
}
}
