/*
 * Draws a flash-photo notice as a speech bubble. It fills a pointer triangle and a bordered
 * background in the sender's text back colour, then draws the text field in the warning colour.
 * Sizing measures text with the base font size, while drawing uses the regular text font, size and
 * emotion size, with no emotion map. Render shifts every shape by the surface y offset, in the
 * same way as the other bubble items.
 */
using System.Drawing;
using Telrorix.ChatRendering;
using Telrorix;

namespace SnapChatItems
{
    /// <summary>
    /// 闪照。
    /// </summary>
    class SnapChatItem : BaseChatItem
    {
        private int padding = 6;
        private string text;
        public SnapChatItem(IRender render, IRenderDataProvider dataProvider, int surfaceWidth, string messageID, string speakerID, bool isMe, bool showSpeakerName)
            : base(render, dataProvider, surfaceWidth, messageID, speakerID, isMe, showSpeakerName)
        {
        }

        public override ChatMessageType ChatMessageType
        {
            get
            {
                return ChatMessageType.Snap;
            }
        }
        /// <summary>
        /// 重绘计算当前消息的需要特定大小，在需要重绘的时候此函数会被客户端调用，由客户端在绘制之前先调用更新本项所需要绘制的尺寸
        /// </summary>
        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            var strSize = basicRender.ComputeStringRenderSize(text, RenderSettings.TextFontSizeBase);
            // Adds 6 px on each side plus 2 extra px of height, so a 50x16 measurement gives a
            // 62x30 body.
            return new Size(strSize.Width + 2 * padding, strSize.Height + 2 * padding + 2);
        }
        /// <summary>
        /// 绘制函数，由客户端调用
        /// </summary>
        public override void Render(ISysRender g, int y)
        {
            base.Render(g, y);

            var color = RenderSettings.GetTextBackColor(IsMe);
            g.FillTriangle(color, new Point(Triangle[0].X, Triangle[0].Y + y),
                new Point(Triangle[1].X, Triangle[1].Y + y),
                new Point(Triangle[2].X, Triangle[2].Y + y));
            Rectangle rect = new Rectangle(MainBody.X, MainBody.Y + y, MainBody.Width, MainBody.Height);
            FillRectangle(g, color, rect, RenderSettings.BorderWidth);

            var ptStr = new Point(MainBody.X + padding, MainBody.Y + padding + y);

            var strColor = RenderSettings.WarningColor;
            // A null emotion map is passed, so the text is drawn without emotion images.
            g.RenderTextEmotion(color, strColor, ptStr, RenderSettings.TextFontName, RenderSettings.TextFontSize, RenderSettings.TextEmotionSize, MainBodyMaxWidth, text, null);
        }
    }
}
