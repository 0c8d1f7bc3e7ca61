/*
 * ViewBaseContract holds the owner, page and view identifiers that locate a view, and each derived
 * contract adds exactly one changed attribute for it: line width, dash flag, color, content or
 * rotation.
 */
namespace SOLTADEX.Service4Web
{
    public class ViewBaseContract : IBaseContract
    {
        public string OwnerID { get; set; }
        public int PageID { get; set; }
        public string ViewID { get; set; }
    }

    public class LineWidthChangedContract : ViewBaseContract
    {
        public float LineWidth { get; set; }
    }

    public class LineDashChangedContract : ViewBaseContract
    {
        public bool IsDash { get; set; }
    }

    public class ColorChangedContract : ViewBaseContract
    {
        /// <summary>
        /// The name is fully qualified because this file has no using directive for System.Drawing.
        /// </summary>
        public System.Drawing.Color Color { get; set; }
    }

    public class ContentChangedContract : ViewBaseContract
    {
        public string Content { get; set; }
    }

    public class ViewRotatedContract : ViewBaseContract
    {
        public RotateAngle RotationAngle { get; set; }
    }
}
