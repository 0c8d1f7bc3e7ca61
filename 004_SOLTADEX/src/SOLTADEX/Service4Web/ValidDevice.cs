/*
 * Holds camera, microphone and speaker indexes as plain integers, each zero until set.
 */
using SOLTADEX.Passive;
using SOLTADEX.Paint;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 有效的音视频设备
    /// </summary>
    public class ValidDevice
    {
        public int CameraIndex { get; set; }

        public int MicIndex { get; set; }

        public int SpeakerIndex { get; set; }
    }
}
