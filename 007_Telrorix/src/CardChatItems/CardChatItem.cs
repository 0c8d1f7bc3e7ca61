/*
 * Draws a fixed-size contact card for another user: a framed box holding that user's head image,
 * name, a signature line and a footer caption from the string resources. For own messages the card
 * is aligned to the right of the content area; otherwise it sits at the left. Mouse move and leave
 * notifications flip a hover flag, which swaps the border, separator and footer colors. A redraw
 * is requested only when that flag actually changes.
 */
using System.Text;
using Telrorix.ChatRendering;
using System.Drawing;
using ESBasic;
using Localization;


namespace CardChatItems
{
    //卡片消息显示项
    internal class CardChatItem : BaseChatItem
    {
        /// <summary>
        /// The user the card describes, not the speaker; it selects the head image and is what
        /// GetUserId returns.
        /// </summary>
        private string friendUserID;
        private Size mainBodySize;
        private string friendSignature;
        private string friendUserName;

        public string GetUserId()
        {
            return this.friendUserID;
        }

        //消息类型
        public CardChatItem(IRender render, IRenderDataProvider dataProvider, int surfaceWidth, string messageID, string speakerID, bool isMe, bool showSpeakerName, string cardUserID)
            : base(render, dataProvider, surfaceWidth, messageID, speakerID, isMe, showSpeakerName)
        {
            this.friendUserID = cardUserID;
            // The name is resolved once here and the cached string is drawn on every Render.
            this.friendUserName = dataProvider.GetUserName(cardUserID);
            // Render draws down to the 23-pixel footer that starts at 79.
            this.mainBodySize = new Size(240, 102);
        }

        public override ChatMessageType ChatMessageType
        {
            get { return ChatMessageType.Card; }
        }

        protected override System.Drawing.Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            // The size is constant, so changes in surface width never reflow the card.
            return this.mainBodySize;
        }

        //显示项
        public override void Render(ISysRender g, int yOffset)
        {
            base.Render(g, yOffset);

            // The head image is fetched from the data provider on each render, for the card's
            // user.
            var img = this.renderDataProvider.GetUserHeadImage(this.friendUserID);

            //根据是否我发出的消息，确定停靠位置             
            Point bkgrndPt;
            if (this.IsMe)
            {
                // Right-aligns the card: its left edge lies MainBodyMaxWidth minus 240 px past the
                // content origin.
                bkgrndPt = new Point(ContentBackgroundPosition.X + MainBodyMaxWidth - this.mainBodySize.Width, ContentBackgroundPosition.Y);
            }
            else
            {
                bkgrndPt = ContentBackgroundPosition;
            }
            // yOffset is applied only here, so every coordinate below is relative to the card's
            // top-left corner.
            Point bkgrndLocation = new Point(bkgrndPt.X, bkgrndPt.Y + yOffset);

            // A full-size fill followed by one inset by 1 px on each side leaves a 1 px frame in
            // ThumbnailBackColor.
            g.FillRectangle(RenderSettings.ThumbnailBackColor, new Rectangle(bkgrndLocation.X, bkgrndLocation.Y, this.mainBodySize.Width, this.mainBodySize.Height));

            //渲染消息框
            g.FillRectangle(this.isMouseOn ? RenderSettings.HoverBackColor : RenderSettings.ThumbnailBorderColor, new Rectangle(bkgrndLocation.X + 1, bkgrndLocation.Y + 1, this.mainBodySize.Width - 2, this.mainBodySize.Height - 2));

            //绘制底请分割条
            g.FillRectangle(this.isMouseOn ? RenderSettings.ButtonBorderColor : RenderSettings.SeparatorColor, new Rectangle(bkgrndLocation.X + 1, bkgrndLocation.Y + 78, this.mainBodySize.Width - 2, 1));

            //绘制底部区域
            g.FillRectangle(this.isMouseOn ? RenderSettings.ButtonHoverColor : RenderSettings.ButtonBackColor, new Rectangle(bkgrndLocation.X + 1, bkgrndLocation.Y + 79, this.mainBodySize.Width - 2, 23));

            //绘制头像		 
            g.DrawImage(img, new Rectangle(bkgrndLocation.X + 14, bkgrndLocation.Y + 14, RenderSettings.ThumbnailSize.Width, RenderSettings.ThumbnailSize.Height));

            //绘制头像右边的姓名、签名等
            //绘制姓名
            g.DrawString(RenderSettings.ImageBorderColor, new Point(bkgrndLocation.X + 76, bkgrndLocation.Y + 20), this.friendUserName, RenderSettings.SmallTextFontSize, 0, RenderSettings.TextFontName);

            //绘制签名
            g.DrawString(RenderSettings.QuoteBorderColor, new Point(bkgrndLocation.X + 76, bkgrndLocation.Y + 46), this.friendSignature, RenderSettings.SmallEmotionSize, 0, RenderSettings.TextFontName);

            // Footer caption, 14 px in and 3 px below the footer top (79 + 3 = 82), at a fixed
            // size of 12.
            g.DrawString(RenderSettings.DisabledColor, new Point(bkgrndLocation.X + 14, bkgrndLocation.Y + 82), StringResources.GetString(26), 12, 0, RenderSettings.TextFontName);
        }

        //鼠标移动
        bool isMouseOn = false;
        public override void OnMouseLeave()
        {
            if (this.isMouseOn)
            {
                // Clears the hover state and redraws once; further leave calls do nothing until
                // the next move.
                this.isMouseOn = false;
                this.SpringNeedRedraw();
            }
        }

        public override void OnMouseMove(int yOffset, Point point)
        {
            if (!this.isMouseOn)
            {
                // Any move notification counts as hover because the point is not tested, so only
                // the first move after a leave changes anything.
                this.isMouseOn = true;
                this.SpringNeedRedraw();
            }
        }
    }
}
