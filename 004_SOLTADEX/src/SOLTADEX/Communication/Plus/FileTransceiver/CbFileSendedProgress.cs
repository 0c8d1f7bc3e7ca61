using System;

namespace SOLTADEX.Communication.Plus.FileTransceiver
{
    /// <summary>
    /// 文件收取的移动情况。
    /// </summary>
    public delegate void CbFileSendedProgress(string projectID, UInt64 total, UInt64 transfered);
}
