/*
 * Routes incoming messages through an ordered list of handlers, either inline or on a background
 * cycle engine that drains a locked queue. ProcessMessage first diverts messages whose type was
 * added with AddDispersiveKey to the response queue as replies; other messages are handled at once
 * when the dispatcher is disabled, otherwise enqueued. EngineAction, run repeatedly by the engine,
 * dequeues one message, lets the first handler that accepts its type build a reply, and sends that
 * reply on the configured channel. The enabled mode must be chosen before StartEngine, which marks
 * the dispatcher available.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ESBasic.Loggers;
using Messages;
using SOLTADEX.Communication.Basic;
using Resources;

namespace MessageRelay
{
    /// <summary>
    /// 消息引擎（处理器线程）
    /// </summary>
    internal sealed class MessageDispatcher : IMessageHandler, ESBasic.Threading.Engines.IEngineActor, IDisposable
    {
        #region 成员变量
        /// <summary>
        /// 消息处理线程空闲时的调度引擎
        /// </summary>
        private ESBasic.Threading.Engines.AgileCycleEngine engineForProcessThread;

        /// <summary>
        /// Indicate if the engine has been started or not.
        /// </summary>
        private bool available = false;

        /// <summary>
        /// 等待处理的消息队列
        /// </summary>
        private Queue<Message> messagesQueue = new Queue<Message>();

        /// <summary>
        /// 线程保护
        /// </summary>
        private object lockObj = new object();

        /// <summary>
        /// 可以处理的消息处理器列表
        /// </summary>
        private IList<IMessageHandler> processors = new List<IMessageHandler>();

        /// <summary>
        /// 消息响应器
        /// </summary>
        private IResponseQueue responseManager = null;

        /// <summary>
        /// Message types in this set are treated as replies and pushed to the response queue
        /// instead of reaching any handler.
        /// </summary>
        private ESBasic.Collections.DispersiveKeyScope typesScope = new ESBasic.Collections.DispersiveKeyScope();

        /// <summary>
        /// SetLogger ignores null, so this field is never null.
        /// </summary>
        private IAgileLogger logger = new EmptyAgileLogger();

        /// <summary>
        /// 是否使用处理线程（为false时同步处理消息）
        /// </summary>
        private bool enabled = true;

        /// <summary>
        /// 用于回送响应消息的通道
        /// </summary>
        private Channel messageProcessThreadProtocol;

        /// <summary>
        /// Reference point for the pause limit; it is set at construction, not when pausing starts.
        /// </summary>
        private DateTime createTime = DateTime.Now;

        private bool paused = false;

        /// <summary>
        /// Latches true once the limit is hit and is never reset in this class.
        /// </summary>
        private bool timeLimitReached = false;
        #endregion

        #region 构造函数
        /// <summary>
        /// The handlers are copied into a new list, while SetHandlers stores the given list itself;
        /// in both cases order matters because the first accepting handler wins.
        /// </summary>
        public MessageDispatcher(IEnumerable<IMessageHandler> processors, IResponseQueue responseManager)
        {
            this.processors = new List<IMessageHandler>(processors);
            this.responseManager = responseManager;
        }
        #endregion

        #region 配置
        public void SetHandlers(IList<IMessageHandler> value)
        {
            this.processors = value;
        }

        public void SetResponseSink(IResponseQueue value)
        {
            this.responseManager = value;
        }

        public ESBasic.Collections.DispersiveKeyScope GetDispersiveKeys()
        {
            return this.typesScope;
        }

        public void SetDispersiveKeys(ESBasic.Collections.DispersiveKeyScope value)
        {
            // Null is replaced by an empty scope so the Contains check in ProcessMessage always
            // has an object.
            this.typesScope = value ?? new ESBasic.Collections.DispersiveKeyScope();
        }

        public void SetLogger(IAgileLogger value)
        {
            if (value != null)
            {
                this.logger = value;
            }
        }

        public bool GetIsEnabled()
        {
            return this.enabled;
        }

        public void SetIsEnabled(bool value)
        {
            // After StartEngine, changing the mode throws, but setting the current value again is
            // allowed; for example, started with enabled true, SetIsEnabled(false) throws and
            // SetIsEnabled(true) does not.
            if (this.available && value != this.enabled)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(39466));
            }
            this.enabled = value;
        }

        public void SetChannel(Channel value)
        {
            this.messageProcessThreadProtocol = value;
        }

        public bool GetIsPaused()
        {
            return this.paused;
        }

        public void SetIsPaused(bool value)
        {
            this.paused = value;
        }
        #endregion

        #region IEngineActor 成员

        public void AddDispersiveKey(int messageType)
        {
            this.typesScope.Add(messageType);
        }

        /// <summary>
        /// Accepts every type, so if this dispatcher sits in another handler list it takes every
        /// message offered.
        /// </summary>
        public bool CanProcess(int messageType)
        {
            return true;
        }

        /// <summary>
        /// 消息引擎的主方法
        /// </summary>
        public bool EngineAction()
        {
            // While paused past the limit, the action returns false without handling any message.
            if (this.IsTimeLimitReached())
            {
                return false;
            }

            // With nothing queued it sleeps 2 ms so the cycle does not spin, and returns true to
            // keep going.
            if (this.messagesQueue.Count == 0)
            {
                Thread.Sleep(2);
                return true;
            }

            Message data1 = null;
            lock (this.lockObj)
                { data1 = this.messagesQueue.Dequeue(); }
            // Handling runs outside the lock, so producers can keep enqueuing while a handler
            // works.
            Message message1 = this.ProcessRequest(data1);
            if (message1 != null)
                { this.messageProcessThreadProtocol.Send(message1, true, ActionTypeOnChannelIsBusy.Continue); }
            return true;
        }
        #endregion

        #region 方法
        /// <summary>
        /// 启动引擎
        /// </summary>
        public void StartEngine()
        {
            // When disabled no engine is created and ProcessMessage handles messages inline.
            if (this.enabled)
            {
                engineForProcessThread = new ESBasic.Threading.Engines.AgileCycleEngine(this);
                engineForProcessThread.DetectSpanInSecs = 0;
                this.engineForProcessThread.Start();
            }
            // Set in both modes, so the enabled setting is fixed from here on.
            this.available = true;
        }

        /// <summary>
        /// 处理消息：响应消息交给响应器，其余请求放入队列或直接处理。
        /// </summary>
        public Message ProcessMessage(Message request)
        {
            // Checked before the enabled flag, so replies go to the queue in both modes.
            if (this.typesScope.Contains(request.Header.MessageType))
            {
                this.responseManager.PushResponse(request);
                return null;
            }

            if (!this.enabled)
            {
                // In inline mode the handler's reply is returned to the caller rather than sent on
                // the channel.
                return this.ProcessRequest(request);
            }

            lock (this.lockObj)
            {
                this.messagesQueue.Enqueue(request);
            }
            return null;
        }

        /// <summary>
        /// 处理请求，如果处理完毕，返回给客户端的响应消息。
        /// </summary>
        private Message ProcessRequest(Message request)
        {
            try
            {
                // Only the first accepting handler runs; later handlers never see the message,
                // even when that handler returns null.
                foreach (var processor in this.processors)
                {
                    if (processor.CanProcess(request.Header.MessageType))
                    {
                        var response = processor.ProcessMessage(request);
                        return response;
                    }
                }
                // No handler accepted the type, so it is logged and null means no reply is sent.
                this.logger.Log("Response-Meesage-Exception", string.Format("Unkown Message Type: {0}",  request.Header.MessageType), "ProcessRequest", ErrorLevel.High);
                return null;
            }
            catch (Exception ex)
            {
                // Handler exceptions are logged and swallowed, returning null so the engine loop
                // keeps running.
                this.logger.Log(ex, string.Format("Solve Meesage Failed : {0}", request.ToString()), ErrorLevel.High);
                return null;
            }
        }

        private bool IsTimeLimitReached()
        {
            // When not paused there is never a limit.
            if (!this.paused)
            {
                return false;
            }

            if (this.timeLimitReached)
            {
                return true;
            }

            TimeSpan span = DateTime.Now - this.createTime;
            // For example, created at 10:00 and paused, a check at 10:14 gives 14 minutes and
            // false, while one at 10:15 gives true and latches.
            this.timeLimitReached = span.TotalMinutes >= 15d;
            return this.timeLimitReached;
        }

        public void Dispose()
        {
            // An engine exists only if StartEngine ran with enabled true.
            if (engineForProcessThread != null)
            {
                engineForProcessThread.StopAsyn();
            }
        }
        #endregion
    }
}
