/*
 * Lists an application server's states: working normally, process frozen, or Telnet port test
 * failed.
 */
using ESBasic;
using SOLTADEX.Communication.Basic;

namespace SOLTADEX.Communication.Platform.Core
{
    public enum ApplicationServerState
    {
        Normal, //正常工作
        Frozen, //服务进程冻结
        TelnetFailure, //Telnet测试端口失败
    }
}
