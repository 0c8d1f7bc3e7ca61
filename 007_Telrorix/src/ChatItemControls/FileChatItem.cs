/*
 * Draws a file notice line: a wrapped tip text with an Open link to its right, and reports a click
 * on that link to subscribers along with the stored file name. The body size is the measured tip
 * plus a 10 px gap plus the link's width. OnMainBodyChanged then positions the link using that
 * measurement, so the size computation has to run before it. Mouse events are shifted by yOffset
 * into item coordinates before the link is hit-tested.
 */
using System;
using System.Text;
using Telrorix.ChatRendering;
using System.Drawing;
using ESBasic;
using Localization;


namespace ChatItemControls
{
    //文件消息显示项类
    internal class FileChatItem : BaseChatItem
    {
        protected string MessageText;
        protected int Padding;
        private int lPos;
        private int fontSize;
        private string lnkFile;
        private LinkLabel linkLabel;
        private Size fileTipRenderSize;
        private int xWid;
        private event CbGeneric<string> FileOpenCallBack;

        public int GetBodyX()
        {
            return this.lPos;
        }

        public void AddOpenCallback(CbGeneric<string> callback)
        {
            this.FileOpenCallBack += callback;
        }

        public void RemoveOpenCallback(CbGeneric<string> callback)
        {
            this.FileOpenCallBack -= callback;
        }

        /// <summary>
        /// The base gets no data provider, empty message and speaker IDs, and isMe false, so the
        /// item is built without speaker data; fontSize falls back to RenderSettings.ShadowSize
        /// when omitted.
        /// </summary>
        public FileChatItem(IRender render, int userAvatorSize, string tip, string fileName, int? fontSize = null)
            : base(render, null, userAvatorSize, "", "", false, false)
        {
            this.Padding = 6;
            this.lnkFile = string.Empty;
            this.xWid = 10;

            this.MessageText = tip;
            this.fontSize = fontSize == null ? RenderSettings.ShadowSize : fontSize.Value;
            this.lnkFile = fileName;

            this.linkLabel = new LinkLabel(this.basicRender, StringResources.GetString(0), FileBoxButtonType.Open, this.fontSize);
            this.linkLabel.SetNormalColor(Color.Blue);
            this.linkLabel.Visiable = true;
            // The link's redraw requests are forwarded, so its hover color changes reach the host.
            this.linkLabel.NeedRedraw += new Action<LinkLabel>(linkLabel_NeedRedraw);
        }

        void linkLabel_NeedRedraw(LinkLabel obj)
        {
            this.SpringNeedRedraw();
        }

        protected override System.Drawing.Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            this.fileTipRenderSize = this.basicRender.ComputeStringRenderSize(this.MessageText, fontSize, MainBodyMaxWidth);
            // Width is tip width + 10 + link width, and height is tip height + 6 above and below;
            // a 120 px tip and a 30 px link give 160 px.
            return new Size(this.fileTipRenderSize.Width + this.xWid + this.linkLabel.GetSize().Width, this.fileTipRenderSize.Height + 2 * this.Padding);
        }

        protected override void OnMainBodyChanged(bool isSizeChanged)
        {
            base.OnMainBodyChanged(isSizeChanged);
            this.lPos = this.MainBody.X;
            // The link sits 10 px right of the tip, with its Y half the tip height below the body
            // top. Position is stored without yOffset, which the mouse handlers subtract.
            this.linkLabel.Position = new Point(this.lPos + this.fileTipRenderSize.Width + this.xWid, this.MainBody.Y + this.fileTipRenderSize.Height / 2);
        }

        //显示项
        public override void Render(ISysRender g, int yOffset)
        {
            g.DrawString(RenderSettings.MutedColor, new Point(this.lPos, yOffset + this.Padding), this.MessageText, this.fontSize, MainBodyMaxWidth, null);

            this.linkLabel.Render(g, yOffset);
        }

        //鼠标移动
        public override void OnMouseLeave()
        {
            this.linkLabel.SetMouseOn(false);
        }

        public override void OnMouseMove(int yOffset, Point point)
        {
            // Removes the scroll offset so the point matches the link's stored Position.
            Point p = new Point(point.X, point.Y - yOffset);
            bool mouseOn =this.linkLabel.Contains(p);
            this.linkLabel.SetMouseOn(mouseOn);
        }

        public override bool OnMouseDown(bool isLeft, int yOffset, Point point)
        {
            bool handled = false;

            Point p = new Point(point.X, point.Y - yOffset);

            if (this.linkLabel.Visiable)
            {
                if (this.linkLabel.Contains(p))
                {
                    // A hit counts as handled even when no callback is subscribed.
                    if (this.FileOpenCallBack != null)
                    {
                        this.FileOpenCallBack(this.lnkFile);
                    }
                    handled = true;
                }
            }

            // Returns false when the link is hidden or the point misses it; both mouse buttons are
            // treated alike.
            return handled;
        }
    }
}
