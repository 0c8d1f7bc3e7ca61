using ESBasic;
using System.Drawing;
using System.Collections.Generic;

namespace SOLTADEX.Server.ExDeviceInput
{
    /// <summary>
    /// Brings external capture devices into the server as media sources.
    /// </summary>
    public interface ICaptureDeviceGateway
    {
        event CbGeneric<string, DeviceParas> DeviceLogin;

        event CbGeneric<string> DeviceLogout;

        /// <summary>
        /// Carries device ID, an int, the frame size and the frame bytes.
        /// </summary>
        event CbGeneric<string, int, Size, byte[]> CameraDataReceived;

        /// <summary>
        /// Audio arrives as a list of chunks per delivery.
        /// </summary>
        event CbGeneric<string, List<byte[]>> MicDataReceived;

        void RequestStartCamera(string deviceID);

        void RequestStopCamera(string deviceID);

        void RequestStartMic(string deviceID);

        void RequestStopMic(string deviceID);

        /// <summary>
        /// Asks a device to join and returns whether that succeeded.
        /// </summary>
        bool Invite(string deviceID);
    }
}
