using System.Runtime.CompilerServices;
namespace SOLTADEX.Communication.Plus.Application.Basic
{
    /// <summary>
    ///  The response information (server -> client) of request(client -> server) " Logon" .
    /// </summary>
    public class ResLogonContract : LogonFullResponse 
    {
        /// <summary>
        /// A parameterless constructor is kept so the contract can be created empty and filled in
        /// when deserialized.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResLogonContract() { } 

        /// <summary>
        /// Init the logon result information.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResLogonContract(LogonResult result, string failureCause, bool P2P, bool group, bool useAsP2PServer) : base(result, failureCause, P2P, group, useAsP2PServer) 
        { 
        }
    }
}
