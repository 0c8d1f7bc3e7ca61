/*
 * Declares the callback that receives a file transfer's project ID, disruption type and cause
 * text.
 */
namespace SOLTADEX.Communication.Plus.FileTransceiver
{
    public delegate void CbFileTransDisruptted(string projectID, FileTransDisrupttedType disrupttedType, string cause);
}
