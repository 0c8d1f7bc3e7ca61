/*
 * Declares a disposable chat-history renderer. Callers add, recall, remove and recolor messages
 * through it and hand it objects to draw and measure with. It reports clicks, context-menu
 * requests and exceptions through events. File messages can be tied to transfer controllers
 * through RegisterFileController. Drawing contexts, images and audio resources are typed object,
 * so the same contract can carry either UI framework's types.
 */
using System;
using System.Drawing;
using ESPlus.Application.FileTransfering;
using ESPlus.FileTransceiver;
using ESBasic;
using ESFramework;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 聊天记录的渲染器
    /// </summary>
    public interface IChatRender:IDisposable
    {
        /// <summary>
        /// The drawing and measuring surface, of the same ISysRender type that IChatItem.Render
        /// receives.
        /// </summary>
        ISysRender SysRender { get; } 

        //---------------------------------------------

        event Action<Exception> ExceptionOccured;
        event Action<string, string> CardClicked;//参数表示此名片所属的人。

        event Action<string> SnapClicked;//参数为msgID

        event Action<string, object> ImageClicked; //参数为图片的ID，和图片资源（windows、wpf）

        event Action<string, object> AudioMessageClicked; //参数为语音消息的ID，和语音资源（windows、wpf）

        event Action<string> HeadImageClicked; //参数为表示此头像所属的人。

        event Action<string> CommunicateClicked;//参数是音视频通信对象的ID

        event Action<Point, ChatMessageType, string> ContextMenuCalled;//参数第一个为鼠标位置，第二个为消息类型，第三个为消息ID

        event Action<Point, string> HeadImageContextMenuCalled;//参数第一个为鼠标位置，第二个为用户ID

        event Action<ChatMessageType, string> ChatItemClicked;//Item被单击(在MouseDown中触发)/

        event Action<string> RecalledMessageReEdit;//重新编辑撤回的文本消息
        //-------------------------------------

        void RegisterFileController(IFileController4Render fileController, Func<ITransferingProject, bool> filter, IFileOperator _fileOperator);
        /// <summary>
        /// This overload takes separate controllers for sending and receiving. In both overloads
        /// the filter is a predicate over ITransferingProject, and the IFileOperator is given
        /// alongside.
        /// </summary>
        void RegisterFileController(IFileController4Render fileController4Send, IFileController4Render fileController4Receive, Func<ITransferingProject, bool> filter, IFileOperator _fileOperator);

        /// <summary>
        /// The context is typed object, like the parameter of ISysRender.SetDrawingContext.
        /// </summary>
        void Render(object drawingContext);
        /// <summary>
        /// The same method is declared on ISysRender.
        /// </summary>
        void SetComputeGraphics(object _computeGraphics);

        void AddChatItemCard(string msgID, string userID, string cardUserID, int? index = null);
        /// <summary>
        /// state gives the transfer's starting FileTransState, and offline defaults to true when
        /// omitted.
        /// </summary>
        void AddChatItemFile(string msgID, string userID, string fileName, ulong fileSize, FileTransState state, int? index = null, bool offline = true);
        /// <summary>
        /// observerable is an optional progress source. Every AddChatItem method accepts an
        /// optional nullable index.
        /// </summary>
        void AddChatItemImage(string msgID, string userID, object image, Size imgSize, IProgressObserverable observerable = null, int? index = null);
        void AddChatItemGif(string msgID, string userID, GifImage gifInfo, int? index = null);

        void AddChatItemText(string msgID, string userID, string text, ReferencedChatMessage referenced = null, Color? textColor = null, int? index = null);
        void AddChatItemSnap( string msgID,string userID, int? index = null);

        void AddChatItemAudio(string msgID, string userID, int audioMessageSecs, object audioMessage, int? index = null);

        void AddChatItemMedia(string msgID, string userID, string duration, bool isAudioCommunicate, int? index = null);
        void AddChatItemSystemMessage(string msg, int? index = null);

        void AddChatItemTime(DateTime dt, int? index = null);

        /// <summary>
        /// Any IChatItem is accepted, so a custom item must supply its own height, hit tests, mouse
        /// handling and Render through that interface.
        /// </summary>
        void AddChatItemCustomized(IChatItem item,int? index =null);

        void RecallChatMessage(string msgID);

        /// <summary>
        /// Same as the overload above, with the name of whoever recalled the message added.
        /// </summary>
        void RecallChatMessage(string msgID, string operatorName);


        void RemoveChatMessage(string msgID);

        //修改文本消息的颜色（修改某个人gontentItems的颜色）
        void ChangeChatItemTextColor(string userID, Color? color);

        /// <summary>
        /// Start, stop and IsPlayingAudioMessageAnimation are all keyed by message ID.
        /// </summary>
        void StartPlayAudioMessageAnimation(string msgID);
        void StopPlayAudioMessageAnimation(string msgID = null);

        bool IsPlayingAudioMessageAnimation(string msgID);

        /// <summary>
        /// Pairs with ClearSelText below.
        /// </summary>
        string GetSelectedText();

        void ClearSelText();
    }
}
