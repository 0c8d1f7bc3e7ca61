using System.Net.Sockets;

namespace SOLTADEX.Communication.Basic.Engine.Tcp.StriveServer
{
  /// <summary>
  /// 文本协议
  /// </summary>
  public class DefaultTextContractHelper : ITextContractHelper
  {
    private System.Collections.Generic.List<byte[]> endTokens;

    /// <summary>
    /// Each token ends a message; it is matched as its UTF-8 bytes.
    /// </summary>
    public DefaultTextContractHelper(params string[] endTokens)
    {
      this.endTokens = new System.Collections.Generic.List<byte[]>();
      foreach (string token in endTokens)
      {
        this.endTokens.Add(System.Text.Encoding.UTF8.GetBytes(token));
      }
    }

    /// <summary>
    /// Returns the stored list itself, so caller changes alter these end tokens.
    /// </summary>
    public System.Collections.Generic.List<byte[]> EndTokens => this.endTokens;
  }
}
