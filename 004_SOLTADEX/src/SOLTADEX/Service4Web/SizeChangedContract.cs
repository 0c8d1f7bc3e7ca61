/*
 * Flattens an owner ID, a video size and a device count into settable properties.
 */
namespace SOLTADEX.Service4Web
{
    public class SizeChangedContract : IBaseContract
    {
        public SizeChangedContract(string ownerID, System.Drawing.Size videoSize, int ownerDeviceCount)
        {
            this.OwnerID = ownerID;
            // The Size is split into two ints, so the object holds only ints and a string.
            this.VideoWidth = videoSize.Width;
            this.VideoHeight = videoSize.Height;
            this.OwnerDeviceCount = ownerDeviceCount;
        }

        public int OwnerDeviceCount { get; set; }

        public string OwnerID { get; set; }

        public int VideoWidth { get; set; }

        public int VideoHeight { get; set; }
    }
}
