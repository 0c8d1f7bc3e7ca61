namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 获取当前课件页面数据中放大的图像的数据
    /// </summary>
    public class GetZoomImageDataContract : IBaseContract
    {
        /// <summary>
        /// 图片数据的长度
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// 图片数据的Base64编码
        /// </summary>
        public string ImageData4Base64 { get; set; }
    }
}
