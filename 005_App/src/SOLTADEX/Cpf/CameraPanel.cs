/*
 * Paints camera frames in software as a CPF control implementing ICameraPanel. DrawImage turns raw
 * RGBA bytes into a bitmap, stores it with source and destination rectangles and the frame's
 * VideoParameters, requests a redraw and releases the previous bitmap. OnRender then draws the
 * stored bitmap plus overlay text. Size changes reach PanelSizeChanged both from
 * DesiredSizeChanged and from OnRender whenever ActualSize differs from lastTimePanelSize. The GPU
 * and window-handle members return neutral values or do nothing.
 */
using System;
using System.Diagnostics;
using CPF;
using CPF.Drawing;
using CPF.Controls;
using CPF.Input;
using CPF.Animation;
using CPF.Styling;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Video;
using ESBasic;

namespace SOLTADEX.Cpf
{
    [CPF.Design.DesignerLoadStyle("res://SOLTADEX.Cpf/Resources/Stylesheet1.css")]
    public class CameraPanel : CPF.Controls.Control, ICameraPanel
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbGeneric panelSizeChanged;
        /// <summary>
        /// Last size reported to PanelSizeChanged; OnRender compares against it so each change is
        /// announced once.
        /// </summary>
        private System.Drawing.Size lastTimePanelSize;
        private Bitmap image;
        private VideoParameters rgba;
        private Rect src;
        private Rect dest;
        private Point secondOrigOfText;
        private Brush textColor;
        private Font font;
        private string statusText;
        private Point origOfText;

        public event CbGeneric PanelSizeChanged
        {
            add { this.panelSizeChanged += value; }
            remove { this.panelSizeChanged -= value; }
        }
        protected override void InitializeComponent()
        {
            this.DesiredSizeChanged += CameraPanel_DesiredSizeChanged;
        }
        private void CameraPanel_DesiredSizeChanged(object sender, EventArgs e)
        {
            this.panelSizeChanged?.Invoke();
            this.lastTimePanelSize = this.PanelSize;
        }

        public System.Drawing.Size PanelSize
        {
            get
            {

                // ActualSize is truncated to whole pixels, e.g. 640.7 × 480.2 becomes 640 × 480.
                return new System.Drawing.Size((int)this.ActualSize.Width, (int)this.ActualSize.Height);
            }
        }
        public void DrawImage(byte[] rgba, System.Drawing.Size imgSize, System.Drawing.Rectangle dest, VideoParameters para)
        {
            this.rgba = para;
            // The previous bitmap is kept so it can be disposed only after the field already
            // points at the new one.
            Bitmap img, oldImg = this.image;
            img = PaintHelper.ConstructARGB32Bitmap(rgba, imgSize.Width, imgSize.Height);
            this.image = img;
            this.dest = new CPF.Drawing.Rect(dest.X, dest.Y, dest.Width, dest.Height);
            // The source covers the whole frame, so the full image is scaled into dest; a 320×240
            // frame with a 640×480 dest is drawn at double size.
            this.src = new CPF.Drawing.Rect(0, 0, imgSize.Width, imgSize.Height);
            this.Invalidate();
            if (oldImg != null)
            {
                oldImg.Dispose();
            }
        }
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (this.image != null)
            {
                dc.DrawImage(this.image, this.dest, this.src);
                if (this.rgba != null)
                {
                    dc.DrawString(this.secondOrigOfText, textColor, this.rgba.ToString(), font);
                }
                // The status text overlay is drawn only when the shared paint helper reports
                // false.
                if (!CpfPaintHelper.Singleton.GetPaintType())
                {
                    dc.DrawString(this.origOfText, textColor, this.statusText, font);
                }
            }

            // lastTimePanelSize is updated before raising the event, so a handler that triggers
            // another render does not report the same change again.
            if (!(this.lastTimePanelSize.Width == this.PanelSize.Width && this.lastTimePanelSize.Height == this.PanelSize.Height))
            {
                this.lastTimePanelSize = this.PanelSize;
                this.panelSizeChanged?.Invoke();
            }
        }

        public IntPtr GetWindowHandle()
        {
            return IntPtr.Zero;
        }
        public void PrepairRendering(bool useGpu)
        {

        }
        public void ClearImage()
        {

        }
        public System.Drawing.Rectangle Translate4GpuRender(System.Drawing.Rectangle rectFromCurPanelOrigin)
        {
            // Returned unchanged; this software panel applies no offset for GPU rendering.
            return rectFromCurPanelOrigin;
        }
    }
}
