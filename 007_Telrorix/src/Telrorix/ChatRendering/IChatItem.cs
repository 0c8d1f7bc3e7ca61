using System;
using System.Drawing;

namespace Telrorix.ChatRendering
{
    public enum ChatMessageType
    {
        /// <summary>
        /// 不受支持的文件类型
        /// </summary>
        None,

        /// <summary>
        /// 文字、表情
        /// </summary>
        TextEmotion,

        /// <summary>
        /// 图片
        /// </summary>
        Image,

        /// <summary>
        /// Gif动态图
        /// </summary>
        Gif,

        /// <summary>
        /// 文件
        /// </summary>
        File,

        /// <summary>
        /// 名片
        /// </summary>
        Card,

        /// <summary>
        /// 截屏
        /// </summary>
        Snap,

        /// <summary>
        /// 语音消息
        /// </summary>
        AudioMessage,

        /// <summary>
        /// 音视频聊天
        /// </summary>
        Media,

        /// <summary>
        /// 引用消息
        /// </summary>
        Referenced,

        /// <summary>
        /// 自定义消息
        /// </summary>
        Customized

    }

    /// <summary>
    /// One drawable message; items are positioned vertically by a startY offset supplied by the
    /// caller.
    /// </summary>
    public interface IChatItem:IDisposable
    {
        /// <summary>
        /// Raised when the item changes on its own and the surface should repaint it.
        /// </summary>
        event Action<IChatItem> NeedRedraw;

        ChatMessageType ChatMessageType { get; }

        string MessageID { get; }
        string SpeakerID { get; }
        bool IsMe { get; }

        /// <summary>
        /// Width changes can change RenderHeight, so heights must be re-read afterwards.
        /// </summary>
        void ChangeSurfaceRenderWidth(int width);

        /// <summary>
        /// startY is the item's top edge on the surface.
        /// </summary>
        void Render(ISysRender g, int startY);

        void OnMouseMove(int startY, Point p);

        /// <summary>
        /// Returns a bool so the caller can tell whether this item handled the press.
        /// </summary>
        bool OnMouseDown(bool leftButton, int startY, Point p);

        void OnMouseUp(bool leftButton);

        void OnMouseLeave();

        int RenderHeight { get; }

        /// <summary>
        /// Hit tests take the same startY as Render so they match the drawn position.
        /// </summary>
        bool MessageMainBodyContains(int startY, Point pt);
        bool HeadImageContains(int startY, Point pt);

        void Initialize();

        void Reset();

        /// <summary>
        /// Vertical gap to leave below this item before the next one.
        /// </summary>
        int NextItemSpaceLength { get; }
    }
}
