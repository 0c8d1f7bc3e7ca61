/*
 * Wraps an inner connection host, authenticator and user registry, forwarding each call to them
 * while timing it in a SessionRegistry. Every forwarding method opens a call record before the
 * inner call and closes it in a finally block, flagging it failed when the inner call throws and
 * then rethrowing, so statistics cover successes and failures alike. Initialize must supply the
 * inner objects before any forwarding call, though the user-lookup methods accept a null registry
 * by returning an empty list. Verification and user-lookup calls are recorded under fixed negative
 * type codes rather than an information type.
 */
using System.Collections.Generic;
using SOLTADEX.Communication.Basic;
using InformationHandling;
using UserRegistry;
using SessionTracking;
using Authentication;

namespace Relay
{
    internal class RelayHandler : IConnectionHost, IAuthenticator, IUserRegistry
    {
        public void Initialize(IConnectionHost connectionHost, IAuthenticator authenticator, IUserRegistry userRegistry)
        {
            this.connectionHost = connectionHost;
            this.authenticator = authenticator;
            this.userRegistry = userRegistry;
        }

        public void HandleInformation(string userId, int informationType, byte[] info)
        {
            // Opens a record keyed by the caller's informationType with kind Information before
            // forwarding; failed is set only in the catch, so EndCall receives true exactly when
            // the host threw.
            int callId = sessionRegistry.BeginCall(informationType, CallKind.Information);
            bool failed = false;
            try
            {
                connectionHost.HandleInformation(userId, informationType, info);
            }
            catch
            {
                failed = true;
                // A bare throw rethrows the original exception with its stack trace, and the
                // finally block still closes the record afterward.
                throw;
            }
            finally
            {
                sessionRegistry.EndCall(callId, failed);
            }
        }

        public byte[] HandleQuery(string userId, int informationType, byte[] query)
        {
            int callId = sessionRegistry.BeginCall(informationType, CallKind.Query);
            bool failed = false;
            byte[] result;
            try
            {
                result = connectionHost.HandleQuery(userId, informationType, query);
            }
            catch
            {
                failed = true;
                throw;
            }
            finally
            {
                sessionRegistry.EndCall(callId, failed);
            }
            // Returned after the finally, so EndCall has already run; result is only assigned when
            // the query succeeded.
            return result;
        }

        public bool VerifyUser(string systemToken, string userId, string password, out string failureCause)
        {
            // The constant -10000 serves as the statistics key, so all VerifyUser calls pool into
            // one entry, kept apart from BuildReply's -10006 even though both use kind
            // Verification.
            int callId = sessionRegistry.BeginCall(-10000, CallKind.Verification);
            bool failed = false;
            bool result;
            try
            {
                result = authenticator.VerifyUser(systemToken, userId, password, out failureCause);
            }
            catch
            {
                failed = true;
                throw;
            }
            finally
            {
                sessionRegistry.EndCall(callId, failed);
            }
            return result;
        }

        public string BuildReply(AgileIPE endPoint, int code, string token)
        {
            int callId = sessionRegistry.BeginCall(-10006, CallKind.Verification);
            bool failed = false;
            string result;
            try
            {
                result = authenticator.BuildReply(endPoint, code, token);
            }
            catch
            {
                failed = true;
                throw;
            }
            finally
            {
                sessionRegistry.EndCall(callId, failed);
            }
            return result;
        }

        public List<string> GetOnlineUsers(string groupId)
        {
            int callId = sessionRegistry.BeginCall(-10004, CallKind.OnlineUsers);
            bool failed = false;
            List<string> result;
            try
            {
                // A null userRegistry yields a new empty list instead of an exception, and the
                // call is still recorded as successful.
                result = ((userRegistry != null) ? userRegistry.GetOnlineUsers(groupId) : new List<string>());
            }
            catch
            {
                failed = true;
                throw;
            }
            finally
            {
                sessionRegistry.EndCall(callId, failed);
            }
            return result;
        }

        public List<string> FindUsers(string keyword)
        {
            int callId = sessionRegistry.BeginCall(-10005, CallKind.UserSearch);
            bool failed = false;
            List<string> result;
            try
            {
                result = ((userRegistry != null) ? userRegistry.FindUsers(keyword) : new List<string>());
            }
            catch
            {
                failed = true;
                throw;
            }
            finally
            {
                sessionRegistry.EndCall(callId, failed);
            }
            return result;
        }

        public void RegisterUser(string userId)
        {
        }

        /// <summary>
        /// Hands out the live registry these calls are recorded in, so callers can read active
        /// calls and statistics.
        /// </summary>
        internal SessionRegistry Registry()
        {
            return sessionRegistry;
        }

        private SessionRegistry sessionRegistry = new SessionRegistry();

        private IConnectionHost connectionHost;

        private IAuthenticator authenticator;

        private IUserRegistry userRegistry;
    }
}
