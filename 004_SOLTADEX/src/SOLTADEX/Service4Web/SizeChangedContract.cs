namespace SOLTADEX.Service4Web
{
    public class SizeChangedContract : IBaseContract
    {
        public int OwnerDeviceCount { get; set; }

        public string OwnerID { get; set; }

        /// <summary>
        /// Video dimensions per owner; width and height stay zero when unset.
        /// </summary>
        public int VideoWidth { get; set; }

        public int VideoHeight { get; set; }
    }
}
