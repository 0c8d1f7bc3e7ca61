using SOLTADEX.Communication.Basic;

namespace ItemProviders
{

    /// <summary>
    /// Returns the handler at a zero-based int index.
    /// </summary>
    internal interface IItemProvider
    {

        IMessageHandler GetItemAt(int index);
    }
}
