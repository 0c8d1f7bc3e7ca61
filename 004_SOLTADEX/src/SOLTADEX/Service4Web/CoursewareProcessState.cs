namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// Stages a courseware file goes through; Damaged marks a failure.
    /// </summary>
    public enum CoursewareProcessState
    {
        Idel = 0,
        Downloading,
        ConvertToImage,
        LoadImages,
        Damaged
    }
}
