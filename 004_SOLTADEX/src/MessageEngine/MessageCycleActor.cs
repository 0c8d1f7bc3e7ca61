/*
 * Routes each incoming message. Types in the filter key set go to the response queue for waiting
 * senders, and the rest go to the first registered handler that accepts the type. When listening
 * is on, Start2 runs a cycle engine that takes one message per cycle from a locked queue and sends
 * any handler reply back through the channel. When listening is off, ProcessMessage runs the
 * handler inline and returns its reply to the caller. SetEnabled must come before Start2, and in
 * listening mode SetChannel must come before any reply is produced.
 */
using System;
using System.Collections.Generic;

using ESBasic.Threading.Engines;
using ESBasic.Collections;
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic;
using ResponseQueues;
using Localization;

namespace MessageEngine
{
    /// <summary>
    /// 对事件分派中心系统应答类（响应服务器推送）
    /// </summary>
    internal sealed class MessageCycleActor : IMessageHandler, IEngineActor, IDisposable
    {
        /// <summary>
        /// Created only by Start2 when listening is on; otherwise it stays null, which Dispose
        /// checks.
        /// </summary>
        private AgileCycleEngine engine;

        /// <summary>
        /// 系统消息队列
        /// </summary>
        private Queue<Message> messageQueue = new Queue<Message>();
        /// <summary>
        /// Guards the enqueue in ProcessMessage and the dequeue in EngineAction, which run on the
        /// caller's thread and the engine's cycle.
        /// </summary>
        object queueLocker = new object();
        
        /// <summary>
        /// 注册的处理模块
        /// </summary>
        private IList<IMessageHandler> signalProcessors = new List<IMessageHandler>();

        /// <summary>
        /// Receives messages whose type is in filteKeys, so a sender waiting on that MessageID can
        /// pick them up.
        /// </summary>
        private IResponseQueue msgPickuper = null;//消息拾取器
        private DispersiveKeyScope filteKeys = new DispersiveKeyScope();//过滤的MessageKey
        private IAgileLogger logger = new EmptyAgileLogger();
        private bool isListenning = true;
        private ChannelManager channel = null;
        /// <summary>
        /// Fixed at construction; IsExpired measures age from here, not from when busy was set.
        /// </summary>
        private DateTime createTime = DateTime.Now;
        private bool isBusy = false;
        private bool isExpired = false;

        /// <summary>
        /// 事件分派中心系统应答类的构造函数
        /// </summary>
        /// <param name="processors">处理模块</param>
        /// <param name="msgPickuper">消息拾取器</param>
        public MessageCycleActor(IEnumerable<IMessageHandler> processors, IResponseQueue msgPickuper)
        {
            this.signalProcessors = new List<IMessageHandler>(processors);
            this.msgPickuper = msgPickuper;
        }

        public void SetSignalProcessors(IList<IMessageHandler> value)
        {
            this.signalProcessors = value;//若直接设置，线程安全可能出问题。
        }

        /// <summary>
        /// 设置消息拾取器
        /// </summary>
        public void SetResponseHub(IResponseQueue value)
        {
            this.msgPickuper = value;
        }

        /// <summary>
        /// 获取需要过滤的MessageKeyPool
        /// </summary>
        public DispersiveKeyScope GetKeyScope()
        {
            return filteKeys;
        }

        /// <summary>
        /// 设置需要过滤的MessageKeyPool
        /// </summary>
        public void SetKeyScope(DispersiveKeyScope value)
        {
            // Null is replaced with an empty set so ProcessMessage can call Contains without a
            // null check.
            filteKeys = value == null ? new DispersiveKeyScope() : value;
        }

        /// <summary>
        /// 设置日志记录器
        /// </summary>
        public void SetLogger(IAgileLogger value)
        {
            // A null logger is ignored and the current one is kept, which is an EmptyAgileLogger
            // by default.
            if (value == null)
            {
                return;
            }

            logger = value;
        }

        public bool GetEnabled()
        {
            return isListenning;
        }

        public void SetEnabled(bool value)
        {
            // After start, setting the same value is allowed and only a change throws; before
            // start any value is accepted.
            if (isStarted && isListenning != value)
            {
                throw new Exception("must be the first operation after Initialized!");
            }else
            isListenning = value;
        }

        public void SetChannel(ChannelManager value)
        {
            channel = value;
        }

        public bool GetBusy()
        {
            return isBusy;
        }

        public void SetBusy(bool value)
        {
            isBusy = value;
        }

        /// <summary>
        /// Only a busy actor can expire. Once it is busy and 15 minutes have passed since
        /// createTime, the result latches true. For example, an actor created and then marked busy
        /// 20 minutes later is expired on its first check.
        /// </summary>
        private bool IsExpired()
        {
            if (!this.isBusy)
            {
                return false;
            }

            if (this.isExpired)
            {
                return true;
            }

            TimeSpan span = DateTime.Now - this.createTime;
            this.isExpired = span.TotalMinutes >= 15;
            return this.isExpired;
        }

        bool isStarted = false;
        /// <summary>
        /// Sets isStarted even when not listening, which freezes SetEnabled; in that case no engine
        /// exists.
        /// </summary>
        public void Start2()
        {
            if (this.isListenning)
            {
                engine = new AgileCycleEngine(this);
                engine.DetectSpanInSecs = 0;
                engine.Start();
            }

            isStarted = true;
        }

        /// <summary>
        /// 过滤指定的消息类型
        /// </summary>
        /// <param name="messageType"></param>
        public void AddKey(int messageType)
        {
            this.filteKeys.Add(messageType);
        }

        public Message ProcessMessage(Message message)
        {
            // Filtered types skip both the handlers and the queue.
            if (this.filteKeys.Contains(message.Header.MessageType))
            {
                msgPickuper.PushResponse(message);
                return null;
            }

            // In non-listening mode the handler reply is returned to the caller instead of being
            // sent through the channel.
            if (!this.isListenning)
            {
                return this.PushNotify(message);
            }

            lock (this.queueLocker)
            {
                // Listening mode returns null at once; any reply is sent later by EngineAction.
                this.messageQueue.Enqueue(message);
            }
            return null;
        }

        /// <summary>
        /// Uses only the first processor whose CanProcess accepts the type and returns its result
        /// even if that is null, so later processors never see the message. The inner loop runs at
        /// most once per processor. If no processor matches, the message is logged and null is
        /// returned. Handler exceptions are logged and also give null.
        /// </summary>
        private Message PushNotify(Message message)
        {
            try
            {
                foreach (var processor in this.signalProcessors)
                {
                    //接收到消息，如果处理器可以处理，则调用处理器处理消息。
                    while (true)
                    {
                        if (processor.CanProcess(message.Header.MessageType))
                        {
                            Message responseMessage = processor.ProcessMessage(message);
                            return responseMessage;
                        }
                        break;
                    }//while

                }//foreach管理器

                //没有处理器可以处理服务器推送的消息，说明系统中没有注册某模块
                //记录日志
                this.logger.Log("输出未处理的消息! " , string.Format("SrcMsgType:{0}", message.Header.MessageType), ResourceCipher.ReadEmbeddedString(39728), ErrorLevel.High);
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, string.Format("短链接消息反馈处理异常！{0}", message.ToString()), ErrorLevel.High);
            }

            return null;
        }

        /// <summary>
        /// Accepts every type, so when used as a handler it never rejects a message.
        /// </summary>
        public bool CanProcess(int messageType)
        {
            return true;
        }

        /// <summary>
        /// Handles at most one message per cycle and reports false to the engine once the actor has
        /// expired.
        /// </summary>
        public bool EngineAction()
        {
            if (this.IsExpired())
            {
                return false;
            }

            if (this.messageQueue.Count == 0)
            {
                // Short pause so an empty queue is not polled in a tight loop.
                System.Threading.Thread.Sleep(2);
                return true;
            }

            Message message;
            lock (this.queueLocker)
            {
                message = this.messageQueue.Dequeue();
            }

            Message response = this.PushNotify(message);
            if (response != null)
            {
                // Replies go out with needSendTimes true and Continue on a busy channel.
                this.channel.Send(response, true, ActionTypeOnChannelIsBusy.Continue);
            }
            return true;
        }


        /// <summary>
        /// A stop is requested only when Start2 created an engine; disposing an unstarted or
        /// non-listening actor does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.engine != null)
            { 
                this.engine.StopAsyn();
            }
        }
    }
}
