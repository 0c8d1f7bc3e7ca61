/*
 * Extends the logon response with three flags for P2P availability, use as a P2P server and the
 * group relation service. The parameterless constructor leaves every flag false, while the full
 * constructor sets result, cause and flags in one step.
 */
using System;

namespace SOLTADEX.Communication.Plus.Application.Basic
{
    /// <summary>
    /// 承载登录操作的完整应答结果。
    /// </summary>
    public class LogonFullResponse : LogonResponse
    {
        public LogonFullResponse()
        {
        }

        public LogonFullResponse(LogonResult result, string failureCause, bool p2PEnabled, bool groupRelationEnabled, bool useAsP2PServer)
        {
            // Result and failure cause go into fields inherited from the base response, since this
            // class declares neither.
            this.logonResult = result;
            this.failureCause = failureCause;
            this.P2PEnabled = p2PEnabled;
            this.GroupRelationEnabled = groupRelationEnabled;
            this.UseAsP2PServer = useAsP2PServer;
        }

        /// <summary>
        /// P2P是否可用。
        /// </summary>
        public Boolean P2PEnabled { get; set; }

        /// <summary>
        /// 是否用作P2P服务额。
        /// </summary>
        public Boolean UseAsP2PServer { get; set; }

        /// <summary>
        /// 是否提供了群关系服务。
        /// </summary>
        public Boolean GroupRelationEnabled { get; set; }
    }
}
