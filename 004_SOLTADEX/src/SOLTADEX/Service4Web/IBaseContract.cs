namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// What every contract the web plug-in sends to or receives from the page is: a plain object
    /// serialized to JSON (MessageSender.SendContract).
    /// </summary>
    public interface IBaseContract
    {
    }
}
