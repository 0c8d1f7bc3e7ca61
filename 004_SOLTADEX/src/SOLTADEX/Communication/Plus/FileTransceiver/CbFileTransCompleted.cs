/*
 * Declares the callback that receives a project ID when a file transfer completes.
 */
namespace SOLTADEX.Communication.Plus.FileTransceiver
{
    public delegate void CbFileTransCompleted(string projectID);
}
