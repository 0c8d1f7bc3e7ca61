/*
 * Draws a centred, muted line of text with no bubble, no sender and no data provider. The
 * constructor fixes the text and the font size, and falls back to RenderSettings.ShadowSize when
 * no size is given. Sizing measures the text wrapped to MainBodyMaxWidth and adds 6 px above and
 * below. When the main body changes, textX is recomputed so the measured width sits centred inside
 * the maximum width, and Render draws at that x.
 */
using System.Drawing;
using Telrorix.ChatRendering;

namespace TextChatItems
{
    /// <summary>
    /// 系统消息类的实例
    /// </summary>
    class TextChatItem : BaseChatItem
    {
        protected string text;
        protected int verticalPadding;
        private int textX;
        private int fontSize;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="render"></param>
        /// <param name="itemID"></param>
        /// <param name="msg">消息体字符串。</param>
        /// <param name="fontSize">消息字体大小。</param>
        public TextChatItem(IRender render, int itemID, string msg, int? fontSize = null) : base(render, null, itemID, "", "", false, false)
        {
            verticalPadding = 6;
            text = msg;
            this.fontSize = fontSize == null ? RenderSettings.ShadowSize : fontSize.Value;
        }

        /// <summary>
        /// 重绘计算当前消息的需要特定大小，在需要重绘的时候此函数会被客户端调用，由客户端在绘制之前先调用更新本项所需要绘制的尺寸
        /// </summary>
        override protected Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            var strSize = basicRender.ComputeStringRenderSize(text, fontSize, MainBodyMaxWidth);
            return new Size(strSize.Width, strSize.Height + 2 * verticalPadding);
        }

        protected override void OnMainBodyChanged(bool bAnimationMode)
        {
            base.OnMainBodyChanged(bAnimationMode);

            // With a MainBodyMaxWidth of 300 and a width of 120, the text starts 90 px to the
            // right of MainBody.X.
            textX = MainBody.X + (MainBodyMaxWidth - MainBody.Width) / 2;
        }

        /// <summary>
        /// 绘制函数，由客户端调用
        /// </summary>
        override public void Render(ISysRender g, int y)
        {
            // Render depends on OnMainBodyChanged having set textX before it runs.
            g.DrawString(RenderSettings.MutedColor, new Point(textX, y + verticalPadding), text, fontSize, MainBodyMaxWidth, null);
        }
    }
}
