/*
 * Defines an exception type that carries an optional message and adds nothing beyond the base
 * Exception.
 */
using System;
using System.Runtime.CompilerServices;
namespace AppErrors
{
  internal class ChannelException : Exception
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ChannelException()
      : base()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ChannelException(string message)
      : base(message)
    {
    }
  }
}
