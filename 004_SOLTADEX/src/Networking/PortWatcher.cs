/*
 * Wraps a CallbackQueue of Message, initialized with the fixed value 100, the given callback and a
 * port number.
 */
using System.Runtime.CompilerServices;
using ESBasic;
using QueueDispatch;
using SOLTADEX.Communication.Basic;
namespace Networking
{
    internal class PortWatcher : CallbackQueue<Message>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PortWatcher(CbGeneric<Message> callback, int port)
        {
            Initialize(100, callback, port);
        }
    }
}
