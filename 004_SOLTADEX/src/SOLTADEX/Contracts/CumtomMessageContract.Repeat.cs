/*
 * Carries a custom message as an integer type, raw bytes and a Tag string.
 */
namespace SOLTADEX.Contracts
{
    public class CumtomMessageContract
    {
       public int MsgType { get; set; }
       public byte[] Msg { get; set; }
       public string Tag { get; set; }
    }
}
