namespace SOLTADEX.Communication.Plus.Application.FileTransfering
{
    /// <summary>
    /// Either side stopping a transfer: the message type says which side, InnerError says it
    /// stopped on an error rather than by choice.
    /// </summary>
    public class CancelFileContract
    {
        public string ProjectID { get; set; }

        public bool InnerError { get; set; }

        public string Cause { get; set; }
    }
}
