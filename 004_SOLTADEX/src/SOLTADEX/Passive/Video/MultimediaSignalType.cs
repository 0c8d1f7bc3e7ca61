namespace SOLTADEX.Passive.Video
{
    /// <summary>
    /// The camera commands a viewer sends the owner; the values are the cases of the owner's
    /// CameraController.HandleGuestMessage.
    /// </summary>
    public enum MultimediaSignalType
    {
        ChangeCameraVideoSize = 1,
        ChangeCameraOutput = 2,
        ChangeCameraEncodeQuality = 4,
        SyncWindowSize = 5,
        /// <summary>
        /// No owner case reads it.
        /// </summary>
        ChangeAutoAdjustCameraEncodeQuality = 7
    }
}
