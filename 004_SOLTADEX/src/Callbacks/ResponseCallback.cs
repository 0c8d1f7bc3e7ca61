using System;
using SOLTADEX.Communication.Basic;

namespace Callbacks
{
    /// <summary>
    /// 接收到响应时调用的回调函数。
    /// </summary>
    delegate void ResponseCallback(Exception ee, Message response, object state);
}
