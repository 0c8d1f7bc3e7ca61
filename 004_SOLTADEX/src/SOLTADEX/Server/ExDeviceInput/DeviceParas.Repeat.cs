/*
 * Holds a camera video size and the chosen video and audio codec types as settable properties.
 */
using System.Drawing;
using ESBasic.ObjectManagement;
namespace SOLTADEX.Server.ExDeviceInput
{
    public class DeviceParas
    {
        public Size CameraVideoSize { get; set; }
        public VideoCodecType VideoCodecType { get; set; }

        public AudioCodecType AudioCodecType { get; set; }
    }
}
