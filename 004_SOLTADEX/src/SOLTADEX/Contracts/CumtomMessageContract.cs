/*
 * Carries an integer message type, raw message bytes and a Tag string.
 */
using SOLTADEX.Passive;

namespace SOLTADEX.Contracts
{
    public class CumtomMessageContract
    {
        public int MsgType { get; set;}

        public byte[] Msg { get; set; }

        public string Tag { get; set; }

    }
}
