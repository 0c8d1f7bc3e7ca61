/*
 * Draws a chat bubble whose text carries emotion IDs. The constructor parses the message once into
 * a display string and an emotion-to-resource map, and sizing and drawing both reuse them. The
 * mouse handlers and Render share the selection state. OnMouseDown records the start point and
 * turns dragging on, OnMouseMove moves the end point and asks for a redraw, and each Render
 * recomputes selectedText from those two points. OnMouseUp with nothing selected falls back to the
 * whole original text, and Reset clears the selection.
 */
using System.Collections.Generic;
using System.Drawing;
using App.ChatItems.Referenced;
using Telrorix.ChatRendering;
using Telrorix;

namespace EmotionChatItems
{
    /// <summary>
    /// 文本表情消息类的实例
    /// </summary>
    class EmotionChatItem : BaseChatItem
    {
        private string originalText;   //原始字符串，包含表情ID
        private string parsedText;     //解析后字符串，用数字特殊字符代替表情ID
        /// <summary>
        /// Holds the unparsed message given to the constructor, and GetRichText reads it back.
        /// </summary>
        private string _renderString;
        private Dictionary<uint, uint> emotionMap; //emotionID->emotionResourceID

        private int padding; //距离边缘距离
        private Color? overlayColor;  //字体颜色
        private string selectedText; //选中字符串
        /// <summary>
        /// When this is set, NextItemSpaceLength halves the gap to the following item.
        /// </summary>
        private ReferencedChatItem emotionInfo;

        private bool isDragging; //是否正在拖动选择文本
        private bool isMouseDown; //是否按下了鼠标
        private bool isOverItem; //拖动时鼠标的位置是否在聊天条目上方
        private Point mouseDownPoint; //记录鼠标按下的位置
        private Point mouseMovePoint; //记录鼠标移动的位置
        private int topY; //顶部在聊天窗口中的Y坐标

        internal string GetRichText()
        {
            return _renderString;
        }

        internal void SetRichText(string richText)
        {
            _renderString = richText;
        }

        public Color? GetOverlayColor()
        {
            return overlayColor;
        }

        public void SetOverlayColor(Color? color)
        {
            overlayColor = color;
        }

        /// <summary>
        /// 获取当前被选中的字符串。
        /// </summary>
        /// <returns></returns>
        public string GetSelectedString()
        {
            return selectedText;
        }

        public ReferencedChatItem GetEmotionInfo()
        {
            return emotionInfo;
        }

        public void SetEmotionInfo(ReferencedChatItem info)
        {
            emotionInfo = info;
        }

        /// <summary>
        /// 获取当前类对应的类型。
        /// </summary>
        public override ChatMessageType ChatMessageType
        {
            get
            {
                return ChatMessageType.TextEmotion;
            }
        }

        public override int NextItemSpaceLength
        {
            get
            {
                // This uses integer division, so a padding of 7 becomes 3 when referenced info is
                // present.
                if (GetEmotionInfo() == null)
                    return RenderSettings.ReferencedTextPadding;
                else return RenderSettings.ReferencedTextPadding / 2;
            }
        }

        /// <summary>
        ///  构造函数.
        /// </summary>
        public EmotionChatItem(IRender render, IRenderDataProvider dataProvider, int itemID, string senderID, string senderName, bool isMe, bool isGroupChat, string msg, Color? fontColor) : base(render, dataProvider, itemID, senderID, senderName, isMe, isGroupChat)
        {
            emotionMap = null;
            padding = 8;
            overlayColor = null;
            selectedText = "";
            isDragging = false;
            isMouseDown = false;
            isOverItem = false;
            topY = 0;

            originalText = msg; 			//原始字符串，包含表情ID

            overlayColor = fontColor;
            Dictionary<uint, uint> emotions = null;
            // Parsing happens only here, and parsedText and emotionMap are reused by sizing and by
            // every Render.
            parsedText = ChatRenderFactory.ParseEmotionRichText(msg, out emotions);
            // The rich text kept here is the raw msg, not the parsed form.
            SetRichText(msg);
            emotionMap = emotions;
        }

        // 重绘计算当前消息的需要特定大小，在需要重绘的时候此函数会被客户端调用，由客户端在绘制之前先调用更新本项所需要绘制的尺寸
        override protected Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            var strSize = basicRender.ComputeTextEmotionRenderSize(RenderSettings.TextFontName, RenderSettings.TextFontSize, RenderSettings.TextEmotionSize, MainBodyMaxWidth, parsedText, emotionMap);
            // Adds the padding on both sides, so a measured 100x20 text becomes a 116x36 body.
            return new Size(strSize.Width + 2 * padding, strSize.Height + 2 * padding);
        }

	    /// <summary>
        /// 绘制函数，由客户端调用  g用来接收绘制的图层 y用来接收需要绘制图片的地址
        /// </summary>
        override public void Render(ISysRender g, int y)
        {
            // Triangle and MainBody points are shifted down by y to place the item on the surface.
            base.Render(g, y);

            var color = RenderSettings.GetTextBackColor(IsMe);

            g.FillTriangle(color, new Point(Triangle[0].X, Triangle[0].Y + y), new Point(Triangle[1].X, Triangle[1].Y + y), new Point(Triangle[2].X, Triangle[2].Y + y));

            var rectWord = new Rectangle(MainBody.X, MainBody.Y + y, MainBody.Width, MainBody.Height); //用来绘制的文字范围\

            //绘制单一背景范围 用来显示背景 因为文字图片重绘后 会放在rectWord对应的位置上 上一方的矩形仅仅绘制箭头
            FillRectangle(g, color, rectWord, RenderSettings.BorderWidth);

            var ptStr = new Point(MainBody.X + padding, MainBody.Y + padding + y);
            Color strColor = RenderSettings.GetTextFontColor(IsMe);
            // A font colour given to the constructor or to SetOverlayColor overrides the default
            // colour for this sender side.
            if (overlayColor != null)
                strColor = overlayColor.Value;
            g.RenderTextEmotion(color, strColor, ptStr, RenderSettings.TextFontName, RenderSettings.TextFontSize, RenderSettings.TextEmotionSize, MainBodyMaxWidth, parsedText, emotionMap);

            // The selection is drawn while dragging or while an earlier selection remains. The
            // return value replaces selectedText, so GetSelectedString reflects the last Render.
            if (isDragging || !string.IsNullOrEmpty(selectedText))
            {
                selectedText = g.RenderTextEmotionSelected(strColor, ptStr, RenderSettings.TextFontName, RenderSettings.TextFontSize, RenderSettings.TextEmotionSize, MainBodyMaxWidth, parsedText, emotionMap, mouseDownPoint, mouseMovePoint, RenderSettings.SuccessColor);
            }
        }


        /// <summary>
        /// 鼠标按键按下触发，由客户端调用.
        /// </summary>
        /// <param name="bInMainBody">是否位于MainBody定义的有效区域.</param>
        /// <param name="y">在render surface坐标系中的左上角Y坐标.</param>
        public override bool OnMouseDown(bool bInMainBody, int y, Point ptLocation)
        {
            base.OnMouseDown(bInMainBody, y, ptLocation);
            // Stored so that OnMouseUp can place the whole-body selection points with the same
            // vertical offset.
            topY = y;
            isMouseDown = true; //按下鼠标
            isOverItem = bInMainBody; //如果聊天条目超出了画板范围,那么bInMainBody=false,否则bInMainBody=true;

            // A press outside the body ends dragging but keeps the old selectedText, and
            // OnMouseMove then ignores movement because isOverItem is false.
            if (!bInMainBody) //如果在聊天条目外按下鼠标
            {
                isDragging = false;
                return false;
            }

            mouseDownPoint = ptLocation;
            mouseMovePoint = ptLocation;

            selectedText = ""; //一开始清0，防止复制上次的数据
            isDragging = true; //进入拖动状态
            SpringNeedRedraw(); //发送重绘请求
            // Both paths report false to the caller.
            bool returnValue = false;

            return returnValue;
        }

        /// <summary>
        /// 鼠标在MainBody区域内移动触发，由客户端调用.
        /// </summary>
        /// <param name="y">chatView中的y坐标.</param>
        /// <param name="ptLocation">鼠标的坐标.</param>
        override public void OnMouseMove(int y, Point ptLocation)
        {
            base.OnMouseMove(y, ptLocation);
            // Movement is ignored unless a press that started inside the main body is still held.
            if (isMouseDown && isOverItem) //按下鼠标，执行拖动操作，并且鼠标是在聊天条目上方
            {
                mouseMovePoint = ptLocation;
                SpringNeedRedraw();
            }
        }

        /// <summary>
        /// 鼠标弹起触发，由客户端调用.
        /// </summary>
        public override void OnMouseUp(bool isRight)
        {
            base.OnMouseUp(isRight);
            isMouseDown = false;

            // A right-button release only redraws and keeps any current selection.
            if (isRight)
            {
                SpringNeedRedraw();
                return;
            }

            // If no text got selected, the whole original message becomes the selection. The
            // points stretch from the body's top-left to 4 px inside its bottom-right, offset by
            // topY. No redraw is requested here, and the next Render recomputes selectedText from
            // these points.
            if (string.IsNullOrEmpty(selectedText))
            {
                selectedText = originalText;
                mouseDownPoint = new Point(MainBody.Location.X, topY + MainBody.Location.Y);
                mouseMovePoint = new Point(MainBody.X + MainBody.Width - 4, topY + MainBody.Y + MainBody.Height - 4);
            }
        }

        /// <summary>
        /// 鼠标离开聊天条目
        /// </summary>
        public override void OnMouseLeave()
        {
            base.OnMouseLeave();
            SpringNeedRedraw();
        }

        /// <summary>
        /// Clears the selection and the drag flag, but leaves isMouseDown and the stored points as
        /// they are.
        /// </summary>
        public override void Reset()
        {
            selectedText = "";
            isDragging = false;
        }
    }
}
