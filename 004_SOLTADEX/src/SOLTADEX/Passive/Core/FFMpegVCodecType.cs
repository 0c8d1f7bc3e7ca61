namespace SOLTADEX.Passive.Core
{
    /// <summary>
    /// Codec choice for FFmpeg based video encoding; members keep their implicit values 0 and 1.
    /// </summary>
    public enum FFMpegVCodecType 
    { 
        H264,
        H265,
        libx264,
        h264_qsv
    }
}
