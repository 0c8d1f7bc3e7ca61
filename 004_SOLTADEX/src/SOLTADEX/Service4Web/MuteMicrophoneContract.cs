/*
 * Pairs an owner ID with a Mute flag as settable data.
 */
namespace SOLTADEX.Service4Web
{
    public class MuteMicrophoneContract : IBaseContract
    {
        public string OwnerID { get; set; }

        public bool Mute { get; set; }
    }
}
