namespace InformationHandling
{

    /// <summary>
    /// Three ways to handle inbound information: answer it, forward it or consume it.
    /// </summary>
    internal interface IInformationHandler : IConnectionHost
    {

        /// <summary>
        /// Only this method returns a reply.
        /// </summary>
        byte[] HandleQuery(string sourceID, int informationType, byte[] info);

        void ForwardInformation(string sourceID, int informationType, byte[] info);

        void HandleInformation(string sourceID, int informationType, byte[] info);
    }
}
