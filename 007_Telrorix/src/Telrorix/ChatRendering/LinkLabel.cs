/*
 * Draws one clickable run of text through a render interface and tracks whether the mouse is over
 * it. Setting Text measures the string and rebuilds the hit rectangle, and setting Position
 * rebuilds it as well, so Contains tests the latest text and position. The host passes mouse input
 * through SetMouseOn and MouseClick, which raise NeedRedraw and Clicked. Render paints the text in
 * the hover or normal color.
 */
using System;
using System.Drawing;

namespace Telrorix.ChatRendering
{
    public partial class LinkLabel
    {
        private string text;

        private IRender render;
        public object Tag { get; set; }
        public int fontSize;
        private Color normalColor;
        private Color hoverColor;
        private Point pos;
        private Size size;

        public event Action<LinkLabel> Clicked;
        /// <summary>
        /// 模拟鼠标移动动作后，触发这个事件，让外部重绘
        /// </summary>
        public event Action<LinkLabel> NeedRedraw;

        private bool mouseOn = false;

        /// <summary>
        /// The render must be stored before Text is assigned, because the Text setter measures the
        /// string with it.
        /// </summary>
        public LinkLabel(IRender render, string text, object tag, int fontSize)
        {
            this.render = render;
            this.fontSize = fontSize;
            this.Tag = tag;
            this.normalColor = RenderSettings.LinkColor;
            this.hoverColor = RenderSettings.SelectionColor;
            this.Visiable = true;
            this.Text = text;
        }
        public bool Visiable { get; set; }
        private Rectangle bounds;
        internal Size GetSize()
        {
            return this.size;
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;

                var size = render.ComputeStringRenderSize(this.text, this.fontSize);
                // A measurement with zero or negative width or height is ignored and the previous
                // size is kept, so an empty first text leaves the size at 0 by 0.
                if (size.Width > 0)
                {
                    if (size.Height > 0)
                    {
                        this.size = size;
                    }
                }

                this.bounds = new Rectangle(this.pos, this.size);
            }
        }

        public Point Position
        {
            set
            {
                this.pos = value;
                this.bounds = new Rectangle(this.pos, this.size);
            }
        }

        public bool Contains(Point pt)
        {
            return this.bounds.Contains(pt);
        }
        /// <summary>
        /// 模拟鼠标移动动作后，触发这个事件，让外部重绘
        /// </summary>
        public void SetMouseOn(bool on)
        {
            // Only a change of state raises NeedRedraw, so repeated moves over the same label
            // cause no extra redraws.
            if (this.mouseOn != on)
            {
                this.mouseOn = on;
                if (this.NeedRedraw != null)
                    this.NeedRedraw(this);
            }

        }
        public void MouseClick()
        {
            if (this.Clicked != null)
                this.Clicked(this);
        }
        internal void SetNormalColor(Color color)
        {
            this.normalColor = color;
        }
        public void Render(ISysRender sysRender, int startY)
        {
            if (Visiable)
            {
                Color color;

                if (!this.mouseOn)
                {
                    color = this.normalColor;
                }
                else
                    color = hoverColor;

                // The position is shifted by startY only when drawing: pos (10, 20) with startY
                // -100 draws at (10, -80), while Contains still tests the unshifted rectangle.
                Point p = new Point(this.pos.X, this.pos.Y + startY);
                sysRender.DrawString(color, p, this.text, this.fontSize);
            }
        }

        public override string ToString()
        {
            return this.text ?? "";
        }
    }
}
