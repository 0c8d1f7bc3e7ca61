/*
 * Draws a quoted earlier message as a shaded box inside a reply. Text, file and card quotes show
 * only their text or file name; image quotes show that text above a scaled-down picture. The size
 * measure stores textSize and imageSize for image quotes, and Render reads those fields afterward,
 * so the measure must run before the first draw. Any other quoted type gets an empty body.
 */
using System.Collections.Generic;
using System.Drawing;
using Telrorix.ChatRendering;

namespace App.ChatItems.Referenced
{
    internal class ReferencedChatItem : BaseChatItem
    {
        private ReferencedChatMessage referencedMessage;
        private int padding;
        private string text;
        private Dictionary<uint, uint> emotionMap;
        private Size textSize;
        private Size imageSize;

        public ReferencedChatItem(IRender render, IRenderDataProvider dataProvider, int surfaceWidth, bool isMe, ReferencedChatMessage referencedMessage)
            : base(render, dataProvider, surfaceWidth, referencedMessage.MessageID, referencedMessage.SpeakerID, isMe, false)
        {
            this.referencedMessage = referencedMessage;
            this.padding = RenderSettings.ReferencedTextPadding;
            // Falls back from the text to the file name, then to an empty string. The parse also
            // fills emotionMap, which every later measure and draw of this text receives.
            this.text = ChatRenderFactory.ParseEmotionRichText(referencedMessage.TextContent ?? referencedMessage.FileName ?? "", out this.emotionMap);
        }

        public override ChatMessageType ChatMessageType
        {
            get
            {
                return ChatMessageType.Referenced;
            }
        }

        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            ChatMessageType type = this.referencedMessage.ChatMessageType;
            if (type == ChatMessageType.TextEmotion || type == ChatMessageType.File || type == ChatMessageType.Card)
            {
                Size size = this.basicRender.ComputeTextEmotionRenderSize(RenderSettings.TextFontName, RenderSettings.ReferencedTextFontSize, RenderSettings.ReferencedTextEmotionSize, this.MainBodyMaxWidth, this.text, this.emotionMap);
                // Padding goes on all four sides, so a 100x20 text with a padding of 4 becomes a
                // 108x28 body.
                return new Size(size.Width + 2 * this.padding, size.Height + 2 * this.padding);
            }

            if (type == ChatMessageType.Image)
            {
                this.textSize = this.basicRender.ComputeTextEmotionRenderSize(RenderSettings.TextFontName, RenderSettings.ReferencedTextFontSize, RenderSettings.ReferencedTextEmotionSize, this.MainBodyMaxWidth, this.text, this.emotionMap);
                this.imageSize = ChatRenderHelper.GetBitmapMaxSize(this.referencedMessage.ImageSize, RenderSettings.ReferencedImageMaxSize);
                // The text sits above the picture, so the width is the larger of the two and the
                // heights add with one padding between them. Example: padding 4, text 100x20 and
                // picture 80x60 give 100 by 84 inside and 108x92 with the outer padding.
                int width = this.textSize.Width > this.imageSize.Width ? this.textSize.Width : this.imageSize.Width;
                int height = this.textSize.Height + this.padding + this.imageSize.Height;
                return new Size(width + this.padding * 2, height + this.padding * 2);
            }

            return new Size(0, 0);
        }

        public override void Render(ISysRender g, int offsetY)
        {
            Rectangle rect = new Rectangle(this.MainBody.X, this.MainBody.Y + offsetY, this.MainBody.Width, this.MainBody.Height);
            this.FillRectangle(g, RenderSettings.ReferencedTextBackColor, rect, RenderSettings.BorderWidth);

            // Content starts one padding in from the box corner, the same inset the size measure
            // reserved.
            Point referencedMainBodyContentPos =
                new Point(this.MainBody.X + this.padding, this.MainBody.Y + this.padding + offsetY);
            g.RenderTextEmotion(RenderSettings.ReferencedTextBackColor, RenderSettings.ReferencedTextFontColor, referencedMainBodyContentPos, RenderSettings.TextFontName, RenderSettings.ReferencedTextFontSize, RenderSettings.ReferencedTextEmotionSize, this.MainBodyMaxWidth, this.text, this.emotionMap);

            // Only image quotes have a picture below the text.
            if (this.referencedMessage.ChatMessageType != ChatMessageType.Image)
                return;

            // The picture starts one padding below the text, matching the gap counted in the
            // height measure.
            Rectangle imageRect =
                new Rectangle(this.MainBody.X + this.padding, this.MainBody.Y + this.padding * 2 + this.textSize.Height + offsetY, this.imageSize.Width, this.imageSize.Height);
            g.DrawImage(this.referencedMessage.Image, imageRect);
        }
    }
}
