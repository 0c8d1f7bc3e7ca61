/*
 * Wraps one audio message, possibly null, in a contract object.
 */
using SOLTADEX.Passive.ShortMessages;

namespace SOLTADEX.Service4Web
{
    public class AudioMessageContract : IBaseContract
    {
        public AudioMessage? AudioMessage { get; set; } 
    }
}
