using System;
using System.Text;
using SOLTADEX.Service4Web;
using SOLTADEX.Passive;
using ESBasic.Loggers;
using System.Net;
using App.Transport;
using ESBasic;
using SOLTADEX;

namespace MultimediaBridge
{
    /// <summary>
    /// 在这里实现多媒体插件
    /// </summary>
    class SoltadexWebService : ISoltadexService4Web, IDisposable, UserSessionHandler
    {
        /// <summary>
        /// The service logs to a file beside the program; users reach it through Logger.
        /// </summary>
        public SoltadexWebService()
        {
            this.logger = new ESBasic.Loggers.FileAgileLogger(System.AppDomain.CurrentDomain.BaseDirectory + "SoltadexWebLog.txt");
        }

        #region 公开属性 ...
        /// <summary>
        /// 日志输出器
        /// </summary>
        public ESBasic.Loggers.IAgileLogger Logger
        {
            get { return this.logger; }
        }

        #endregion ...Properties...

        #region 公开方法 ...
        /// <summary>
        /// ISoltadexService：每次启动服务前都会被从磁盘加载插件而调用，务请实现为无状态的
        /// 用默认端口启动Web服务
        /// </summary>
        public void Initialize()
        {
            // 9910 is the port used when none is given.
            this.Initialize(9910);
        }

        /// <summary>
        /// ISoltadexService：每次启动服务前都会被从磁盘加载插件而调用，务请实现为无状态的
        /// 用指定端口启动Web服务
        /// </summary>
        public void Initialize(int port)
        {
            //1、设备访问开关：the trial gate (DeviceAccessGate) stays in force; the service grants
            //   itself no exemption.

            //2、启动TCP服务
            this.tcpSession = new App.Transport.TextContractSession(port,
                new SOLTADEX.Communication.Basic.Engine.Tcp.StriveServer.DefaultTextContractHelper(new string[] { Constant.MSG_SPLITTER.ToString() }));

            // The server's AutoReconnect flag is the listener's licence-check skip
            // (TextContractSession.Initialize, LicenseState); the service leaves it off, so the
            // licence checks stay in force.

            // All handlers are attached before tcpSession.Initialize starts the server.
            this.tcpSession.ClientCountChanged += this.OnClientCountChanged;

            this.tcpSession.ClientConnected += this.OnClientConnected;

            this.tcpSession.ClientDisconnected += this.OnClientDisconnected;

            this.tcpSession.MessageReceived += this.OnMessageReceived;
            this.tcpSession.SetIdleTimeout(10485760);
            this.tcpSession.Initialize();

            //3、创建multimedia manager
            this.messageSender = new Messaging.MessageSender(this.tcpSession, this.logger);
            this.clientSession = new RemoteControl.ClientSession(this.messageSender, this.logger, this);
            // Applies any CallBeforeLogin assigned before Initialize. Later assignments reach
            // clientSession through the property setter.
            this.clientSession.SetManagerConfigurator(this.CallBeforeLogin);

            //4、注册多媒体引擎的帧回调
            RemoteViewBridge.RemoteSessionEngine.GetInstance().AddFrameReceivedHandler(this.OnVideoFrameDiscarded);
        }

        /// <summary>
        /// ISoltadexService：运行JS的浏览器发来的消息
        /// </summary>
        public void RaiseJsMessageReceived(int clientID, string message)
        {
            // With no subscribers, the message is dropped.
            this.jsMessageReceived?.Invoke(clientID, message);
        }

        /// <summary>
        /// ISoltadexService：给其他运行JS的浏览器发送消息
        /// </summary>
        public void SendMessageToJs(int cID, string msg)
        {
            // Replies always go to the endpoint held by clientSession. cID selects the page on
            // that client.
            this.messageSender.SendToClient(this.clientSession.GetClientEndPoint(), cID, msg);
        }

        /// <summary>
        /// ISoltadexService：关闭服务时的清理工作
        /// </summary>
        public void Dispose()
        {
            // Shutdown order is shared manager first, then connections are reset before the server
            // stops, then the frame engine stops.
            IMultimediaManager instance = MultimediaManagerFactory.GetSingleton();
            instance.Dispose();
            this.tcpSession.ResetConnections();
            this.tcpSession.StopServer();
            this.tcpSession = null;
            RemoteViewBridge.RemoteSessionEngine.GetInstance().StopEngine();
            this.logger.LogWithTime("攝像頭引擎已關閉...");
        }
        #endregion ...Methods...


        #region 私有属性 ...

        /// <summary>
        /// 日志
        /// </summary>
        private ESBasic.Loggers.IAgileLogger logger;
        /// <summary>
        /// TCP服务的实例
        /// </summary>
        private App.Transport.TextContractSession tcpSession;
        /// <summary>
        /// JS和C#通信的一套机制
        /// </summary>
        private RemoteControl.ClientSession clientSession;
        /// <summary>
        /// MultimediaManager管理器
        /// </summary>
        private Messaging.MessageSender messageSender;
        #endregion ...Properties...

        #region 私有方法 ...

        /// <summary>
        /// 接收到Client的连接请求：一个Client用一个IP标识。一个Client可能多开多个页面，这样可以有多个ID
        /// </summary>
        private void OnClientConnected(System.Net.IPEndPoint remoteIP)
        {
            string msg = string.Format("新的客戶端接入:{0}", remoteIP);
            this.logger.LogWithTime(msg);
        }

        /// <summary>
        /// 测试用：
        /// </summary>
        private void OnClientCountChanged(int remainingCount)
        {
        }

        /// <summary>
        /// 连接断开了：分两种情况：""客户端通知连接中断"和"网络异常断开"
        /// </summary>
        private void OnClientDisconnected(IPEndPoint remoteIP)
        {
            // Only the endpoint that clientSession currently holds triggers engine teardown; other
            // connections closing are ignored here. IPEndPoint equality compares both address and
            // port.
            if (remoteIP.Equals(this.clientSession.GetClientEndPoint()))
            {
                string disconnectIpCameraMsg = string.Format("與服務器斷開連接,現在正嘗試連線...", remoteIP);
                this.logger.LogWithTime(disconnectIpCameraMsg);

                IMultimediaManager multimediaManager = MultimediaManagerFactory.GetSingleton();
                if (null != multimediaManager)
                {
                    // Remote sessions and chat groups are released first, then the shared manager
                    // is disposed.
                    RemoteViewBridge.RemoteSessionEngine.GetInstance().DisconnectAll();
                    ChatGroups.ChatGroupManager.GetInstance().ClearGroups();
                    multimediaManager.Dispose();
                }
            }
        }

        /// <summary>
        /// 由一个TCP服务器组织的完整消息到了：
        /// 1、web客户端发过来的
        /// 2、telnet到该端口发来的
        /// </summary>
        private void OnMessageReceived(IPEndPoint remoteIP, byte[] msg)
        {
            try
            {
                string request = System.Text.Encoding.UTF8.GetString(msg);
                // Drops the last character of each framed message. An empty message makes
                // Substring throw, and the catch below logs it.
                request = request.Substring(0, request.Length - 1);

                int clientID = -1;
                // Only the first '$' is stripped, so later '$' characters stay in the payload.
                // With no '$' at all, the whole text is passed on with clientID -1.
                string[] base64Array = request.Split('$');
                if (base64Array.Length > 1) //表明cID字段有效
                {
                    // If the text before the first '$' is not a number, TryParse sets clientID to
                    // 0, not -1. Example: "3$open" gives clientID 3 and request "open", while
                    // "x$open" gives clientID 0 and request "open".
                    int.TryParse(base64Array[0], out clientID);
                    request = request.Substring(request.IndexOf('$') + 1);
                }
                this.clientSession.MessageReceived(remoteIP, clientID, request);
            }
            catch (Exception ee)
            {
                // Parse and dispatch failures are logged and not rethrown to the TCP session.
                this.logger.Log(ee, "消息接收到的event回调出现异常:", ErrorLevel.High);
            }
        }

        /// <summary>
        /// 多媒体引擎的帧回调：转发给VideoFrameDiscarded事件
        /// </summary>
        private void OnVideoFrameDiscarded(string jsApiName, MultimediaDeviceType deviceType)
        {
            if (null != this.videoFrameDiscarded)
            {
                this.videoFrameDiscarded(jsApiName, deviceType);
            }
        }
        #endregion ...Methods...

        #region UserSessionHandler 成员

        public static string EmptyValue = string.Empty;

        /// <summary>
        /// 丢弃了一帧视频数据
        /// </summary>
        public event CbGeneric<string, MultimediaDeviceType> VideoFrameDiscarded
        {
            add { this.videoFrameDiscarded += value; }
            remove { this.videoFrameDiscarded -= value; }
        }

        /// <summary>
        /// LoginSoltadexServer
        /// </summary>
        public event CbGeneric<string> LoginSoltadexServer
        {
            add { this.loginSoltadexServer += value; }
            remove { this.loginSoltadexServer -= value; }
        }

        /// <summary>
        /// LogoutSoltadexServer
        /// </summary>
        public event CbGeneric<string> LogoutSoltadexServer
        {
            add { this.logoutSoltadexServer += value; }
            remove { this.logoutSoltadexServer -= value; }
        }

        /// <summary>
        /// 使用者要注册SDK消息的回调
        /// </summary>
        public Action<IMultimediaManager> CallBeforeLogin
        {
            get
            {
                return this.callBeforeLogin;
            }
            set
            {
                this.callBeforeLogin = value;
                // Before Initialize, clientSession is null, so the value is only stored;
                // Initialize applies it later.
                if (this.clientSession != null)
                {
                    this.clientSession.SetManagerConfigurator(value);
                }
            }
        }

        private Action<IMultimediaManager> callBeforeLogin;

        public event CbGeneric<int, string> JsMessageReceived
        {
            add { this.jsMessageReceived += value; }
            remove { this.jsMessageReceived -= value; }
        }

        private event CbGeneric<string, MultimediaDeviceType> videoFrameDiscarded;

        private event CbGeneric<string> loginSoltadexServer;

        private event CbGeneric<string> logoutSoltadexServer;

        private event CbGeneric<int, string> jsMessageReceived;


        public void RaiseServerLoggedOut(string user)
        {
            if (this.logoutSoltadexServer != null)
            {
                this.logoutSoltadexServer(user);
            }
        }

        public void RaiseServerLoggedIn(string user)
        {
            if (this.loginSoltadexServer != null)
            {
                this.loginSoltadexServer(user);
            }
        }


        #endregion
    }
}
