/*
 * Carries a server's reply to a client logon as a result value plus a failure-cause string, each
 * held in a protected field behind a property that reads and writes it unchecked.
 */
namespace SOLTADEX.Communication.Plus.Application.Basic
{
    /// <summary>
    /// 表示服务器响应客户端登录请求的信息类。
    /// </summary>
    public class LogonResponse
    {
        protected LogonResult logonResult;
        /// <summary>
        /// 获取或设置给客户端的登录结果，是成功、失败还是需要重定向。
        /// </summary>
        public LogonResult LogonResult
        {
            get { return logonResult; }
            set { logonResult = value; }
        }

        /// <summary>
        /// Nothing here ties this field to the result; it stays null until set.
        /// </summary>
        protected string failureCause;
        
        /// <summary>
        /// 获取或设置给客户端的登录失败的原因。
        /// </summary>
        public string FailureCause
        {
            get { return failureCause; }
            set { failureCause = value; }
        }
    }
}
