/*
 * Wraps a voice message so it can be sent as a web contract.
 */
using SOLTADEX.Passive.ShortMessages;

namespace SOLTADEX.Service4Web
{
    public class AudioMessageContract : IBaseContract
    {
        public AudioMessage  AudioMessage { get; set; }
    }
}
