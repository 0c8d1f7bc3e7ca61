using System.Net.Sockets;
using SOLTADEX.Communication.Basic.Exceptions;
using SOLTADEX.Communication.Basic.Helpers;

namespace SOLTADEX.Communication.Basic.Engine.Tcp.StriveServer
{
  /// <summary>
  /// 文本协议
  /// </summary>
  public class DefaultTextContractHelper : ITextContractHelper
  {
    private System.Collections.Generic.List<byte[]> endTokens;

    /// <summary>
    /// Returns the stored list itself, so caller changes alter these end tokens.
    /// </summary>
    public System.Collections.Generic.List<byte[]> EndTokens => this.endTokens;
  }
}
