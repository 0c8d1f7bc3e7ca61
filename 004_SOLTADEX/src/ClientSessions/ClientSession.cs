namespace ClientSessions
{
    using ESBasic.Collections;
    using ESBasic.ObjectManagement.Managers;
    using SOLTADEX.Server.ExDeviceInput;

    /// <summary>
    /// One connected owner's device settings and the IDs subscribed to its camera and microphone.
    /// </summary>
    internal class ClientSession
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private DeviceParas deviceParams;

        /// <summary>
        /// The subscriber lists are not created by this class. They stay null until a setter
        /// assigns them.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SortedArray<string> cameraSubscribers;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SortedArray<string> micSubscribers;

        public ClientSession()
        {
            cameraSubscribers = new SortedArray<string>();
            micSubscribers = new SortedArray<string>();
        }

        public DeviceParas GetDeviceParams()
        {
            return deviceParams;
        }

        public void SetDeviceParams(DeviceParas value)
        {
            deviceParams = value;
        }

        public SortedArray<string> GetCameraSubscribers()
        {
            return cameraSubscribers;
        }

        public void SetCameraSubscribers(SortedArray<string> value)
        {
            cameraSubscribers = value;
        }

        public SortedArray<string> GetMicSubscribers()
        {
            return micSubscribers;
        }

        public void SetMicSubscribers(SortedArray<string> value)
        {
            micSubscribers = value;
        }
    }
}
