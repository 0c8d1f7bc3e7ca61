namespace MessageFiltering
{
    using SOLTADEX.Communication.Basic;

    /// <summary>
    /// CanPass covers incoming messages and CanSend covers outgoing ones.
    /// </summary>
    internal interface IMessageFilter
    {

        bool CanPass(Message message);

        bool CanSend(Message message);
    }
}
