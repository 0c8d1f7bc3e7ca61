/*
 * Implements IConnectionHost with no behavior: incoming information is discarded and every query
 * gets a null reply.
 */
using System.Runtime.CompilerServices;
using InformationHandling;
namespace QueryHandlers
{
  internal class DefaultQueryHandler : IConnectionHost
  {
    /// <summary>
    /// The body is empty, so none of the arguments is read.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleInformation(string sourceUserId, int informationType, byte[] info)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public byte[] HandleQuery(string sourceUserId, int queryType, byte[] query)
    {
      // Null for every sender, query type and payload.
      return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DefaultQueryHandler()
      : base()
    {
    }
  }
}
