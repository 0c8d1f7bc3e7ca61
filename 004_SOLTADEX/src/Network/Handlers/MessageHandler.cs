/*
 * Takes information and queries from clients and drops them: both notification methods do nothing,
 * and every query gets a null reply.
 */
using InformationHandling;

namespace Network.Handlers
{
    class MessageHandler : IInformationHandler
    {
        public void ForwardInformation(string clientID, int serviceID, byte[] dataObject)
        {
        }


        public void HandleInformation(string clientID, int serviceID, byte[] dataObject)
        {
        }

        public byte[] HandleQuery(string clientID, int serviceID, byte[] dataObject)
        {
            return null;
        }
    }
}
