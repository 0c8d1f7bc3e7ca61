/*
 * Carries a user ID with an integer decibel value for a voice notification.
 */
using SOLTADEX.Contracts;

namespace SOLTADEX.Service4Web
{
    public class MaxVoiceSpeakerNotifiedContract : IBaseContract
    {
        public string UserID { get; set; } = null!; 
        public int Decibel { get; set; } 
    }
}
