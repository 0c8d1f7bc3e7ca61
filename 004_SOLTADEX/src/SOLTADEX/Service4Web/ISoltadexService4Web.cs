using ESBasic;
using System;
using ESBasic.Loggers;
using SOLTADEX.Passive;

namespace SOLTADEX.Service4Web
{
    //禁止在UI线程使用
    public interface ISoltadexService4Web : IDisposable
    {
        /// <summary>
        /// Runs with the manager before login, so options can be set first.
        /// </summary>
        Action<IMultimediaManager> CallBeforeLogin { get; set; }

        IAgileLogger Logger { get; }

        //指定WebSocket监听端口
        void Initialize(int port);

        //默认WebSocket监听端口位7000
        void Initialize();

        event CbGeneric<string, MultimediaDeviceType> VideoFrameDiscarded;

        /// <summary>
        /// msgType tells the JavaScript side how to read msg.
        /// </summary>
        void SendMessageToJs(int msgType, string msg);

        event CbGeneric<int, string> JsMessageReceived;

        /// <summary>
        /// Carries the ID of the user who logged in.
        /// </summary>
        event CbGeneric<string> LoginSoltadexServer;

        event CbGeneric<string> LogoutSoltadexServer;
    }
}
