/*
 * Lists the four outcomes of a logon: success, failure, an existing logon, or a version mismatch.
 */
using ESBasic;
using SOLTADEX.Communication.Basic.Engine;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Plus.FileTransceiver;

namespace SOLTADEX.Communication.Plus.Application.Basic
{
    public enum LogonResult
    {
        Succeed, Failed, HadLoggedOn, VersionMismatched
    }
}
