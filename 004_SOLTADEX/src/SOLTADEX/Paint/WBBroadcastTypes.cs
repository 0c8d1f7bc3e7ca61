/*
 * Declares the same set of broadcast codes as auto-implemented properties, each starting at 0 and
 * settable without checks. Constructing an instance always passes 400 to the BaseInformationTypes
 * constructor.
 */
namespace SOLTADEX.Paint
{
    public class WBBroadcastTypes : SOLTADEX.Communication.Plus.Application.CustomizeInfo.BaseInformationTypes
    {
        /// <summary>
        /// The value 400 goes to the base unchanged; the constructor body sets none of the
        /// properties, so every code reads 0 until assigned.
        /// </summary>
        public WBBroadcastTypes() : base(400)
        {
        }

        /// <summary>
        /// Each auto-property has its own hidden backing field; for example, setting AddView to 5
        /// leaves RemoveView at 0.
        /// </summary>
        public int AddView { get; set; }
        public int RemoveView { get; set; }
        public int MoveViews { get; set; }
        public int ResizeView { get; set; }
        public int TopMost { get; set; }
        public int BottomMost { get; set; }
        public int TopMove { get; set; }
        public int BottomMove { get; set; }
        public int ChangeFilledColor { get; set; }
        public int ChangeLineWidth { get; set; }
        public int ChangeLineDash { get; set; }
        public int ChangeLineColor { get; set; }
        public int ChangeTextFont { get; set; }
        public int ChangeContent { get; set; }
        public int RemovePage { get; set; }
        public int AddPage { get; set; }
        public int ClearWork { get; set; }
        public int ClearPage { get; set; }
        public int CurrentPageIndexChanged { get; set; }
        public int LaserPointerPositionChanged { get; set; }
        public int ScrollPositionChanged { get; set; }
        public int TagChanged { get; set; }
        public int Rotate { get; set; }
        public int PictureViewSetAsBackImage { get; set; }
    }
}
