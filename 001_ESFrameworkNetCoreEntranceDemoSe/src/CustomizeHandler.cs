using ESPlus.Application.CustomizeInfo;

namespace ESFramework.NetCore.EntranceDemo.Server
{
    /// <summary>
    /// The demo's handler of customised information: it keeps nothing and answers no query
    /// (Program writes each received message's type from the engine's MessageReceived).
    /// </summary>
    public class CustomizeHandler : ICustomizeHandler
    {
        public void HandleInformation(string sourceUserID, int informationType, byte[] info)
        {
        }

        public byte[] HandleQuery(string sourceUserID, int informationType, byte[] info)
        {
            return null;
        }
    }
}
