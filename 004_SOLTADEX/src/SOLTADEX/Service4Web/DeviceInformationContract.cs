/*
 * Plain data contracts for multimedia devices: settings for choosing and configuring a camera and
 * microphone, lists of the available cameras, microphones and speakers, the frame sizes one camera
 * supports, and whether a given device type is working. The types share no state and hold no logic
 * beyond one constructor that copies its arguments.
 */
using SOLTADEX.Passive;
using System.Collections.Generic;

namespace SOLTADEX.Service4Web
{
    public class SetMultimediaManagerParametersContract
    {
        public int CameraDeviceIndex { get; set; }

        public int CameraVideoWidth { get; set; }

        public int CameraVideoHight { get; set; }

        public int CameraEncodeQuality { get; set; }

        public bool OutputVideo { get; set; }

        public int MicrophoneDeviceIndex { get; set; }

        public bool OutputAudio { get; set; }
    }

    public class DeviceListContract : IBaseContract
    {
        public List<CameraInformation> CameraInformationList { get; set; }

        public List<MicrophoneInformation> MicrophoneInformationList { get; set; }

        public List<SpeakerInformation> SpeakerInformationList { get; set; }
    }


    public class CameraSupportSizeContract : IBaseContract
    {
        /// <summary>
        /// Identifies which camera the sizes in SizeList belong to.
        /// </summary>
        public int CameraIndex { get; set; }

        /// <summary>
        /// Each entry is a System.Drawing.Size width and height pair.
        /// </summary>
        public List<System.Drawing.Size> SizeList { get; set; }
    }

    public class DeviceIsWorkingContract : IBaseContract
    {
        /// <summary>
        /// Sets both properties from the arguments, but both stay settable afterwards.
        /// </summary>
        public DeviceIsWorkingContract(MultimediaDeviceType multimediaDeviceType, bool deviceIsWorking)
        {
            this.MultimediaDeviceType = multimediaDeviceType;
            this.DeviceIsWorking = deviceIsWorking;
        }

        public MultimediaDeviceType MultimediaDeviceType { get; set; }

        public bool DeviceIsWorking { get; set; }
    }
}
