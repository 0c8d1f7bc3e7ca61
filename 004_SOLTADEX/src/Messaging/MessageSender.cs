using System;
using System.Text;
using App.Transport;
using ESBasic.Loggers;
using SOLTADEX.Passive;
using Newtonsoft.Json;
using System.Net;
using SOLTADEX.Service4Web;

namespace Messaging
{
    class MessageSender
    {
        #region 属性 ...

        /// <summary>
        /// 日志
        /// </summary>
        private IAgileLogger logger;


        public IAgileLogger GetLogger()
        {
            return this.logger;
        }

        /// <summary>
        /// TCP上下文
        /// </summary>
        private TextContractSession session;

        public MessageSender(TextContractSession session, IAgileLogger logger)
        {
            this.session = session;
            this.logger = logger;
        }
        #endregion ...Properties...

        #region 方法 ...

        /// <summary>
        /// 发送消息
        /// </summary>
        public void SendToClient(IPEndPoint dstEP,int cID, string msg)
        {
            try
            {
                // Outgoing frame is the client ID, CMD_SPLITTER, the payload, then MSG_SPLITTER,
                // encoded as UTF-8. Example: cID 2 and "ok" give "2", CMD_SPLITTER, "ok",
                // MSG_SPLITTER.
                string outputMsg = cID.ToString() + Constant.CMD_SPLITTER + msg +Constant.MSG_SPLITTER;
                // The loop body runs exactly once.
                while (true)
                {
                    this.session.SendMessage(dstEP,System.Text.Encoding.UTF8.GetBytes(outputMsg));
                    break;
                }
            }
            catch (Exception ee)
            {
                // Send failures are only logged, so callers get no error.
                this.logger.Log(ee, "发送数据出现异常:", ErrorLevel.High);
            }
        }

        /// <summary>
        /// 断开除指定客户端之外的其他客户端
        /// </summary>
        public void DisconnectOtherClients(IPEndPoint loginUserIP)
        {
            System.Collections.Generic.List<IPEndPoint> clients = this.session.GetClients();
            if (0 == clients.Count)
            {
                return;
            }
            // Every connected endpoint except loginUserIP is closed.
            foreach (IPEndPoint item in clients)
            {
                if (item.Equals(loginUserIP))
                {
                    continue;
                }
                this.session.CloseClient(item);
            }
        }

        /// <summary>
        /// 发送消息的快捷
        /// </summary>
        public void SendContract(IPEndPoint dstEP,int cID, IBaseContract contract)
        {
            // The contract is serialized with default Json.NET settings and sent as an ordinary
            // message.
            string clientJason = JsonConvert.SerializeObject(contract);
            this.SendToClient(dstEP, cID, clientJason);
        }
        #endregion ...Methods...

    }
}
