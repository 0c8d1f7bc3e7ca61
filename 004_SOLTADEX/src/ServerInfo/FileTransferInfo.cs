namespace ServerInfo
{
    /// <summary>
    /// What the transfer events hand their handlers; every handler casts it to the
    /// FileTransferTask that holds the transfer's state.
    /// </summary>
    class FileTransferInfo
    {
    }
}
