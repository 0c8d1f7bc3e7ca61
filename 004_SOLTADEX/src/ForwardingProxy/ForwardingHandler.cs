/*
 * Sits in front of three handlers, implementing their interfaces and forwarding each call to the
 * matching one while timing it through a CallTracker. Every forwarding method follows the same
 * steps: BeginCall with a method id and kind, call the inner handler, mark the call failed if it
 * throws, then EndCall in finally. This closes every begun call whether the handler succeeds or
 * not. SetHandlers must run first, because meetingEvents and authenticator are used without null
 * checks, and only onlineUserService is tested for null.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SOLTADEX.Communication.Basic;
using CallTracking;
using ServiceContracts;

namespace ForwardingProxy
{
    internal class ForwardingHandler : IConnectionHost, IAuthenticator, IOnlineUserService
    {
        private CallTracker callTracker;
        private IConnectionHost meetingEvents;
        private IAuthenticator authenticator;
        private IOnlineUserService onlineUserService;

        internal CallTracker CallTracker
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.callTracker;
            }
        }

        /// <summary>
        /// Replaces all three targets in one step. Of the three, only onlineUserService is checked
        /// for null before use.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetHandlers(IConnectionHost meetingEvents, IAuthenticator authenticator, IOnlineUserService onlineUserService)
        {
            this.meetingEvents = meetingEvents;
            this.authenticator = authenticator;
            this.onlineUserService = onlineUserService;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInformation(string sourceId, int informationType, byte[] information)
        {
            // Information calls are tracked under their informationType, so statistics build up
            // per message type.
            int callId = this.callTracker.BeginCall(informationType, CallKind.Information);
            bool failed = false;
            try
            {
                this.meetingEvents.HandleInformation(sourceId, informationType, information);
            }
            catch
            {
                // failed is set before the rethrow, so the finally block that runs next reports
                // the call as failed.
                failed = true;
                // A bare throw rethrows the inner handler's exception with its original stack
                // trace.
                throw;
            }
            finally
            {
                // Runs on both the success and the exception path. Without it, a throwing handler
                // would leave its record in the tracker's active-call table.
                this.callTracker.EndCall(callId, failed);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] HandleQuery(string sourceId, int queryType, byte[] query)
        {
            int callId = this.callTracker.BeginCall(queryType, CallKind.Query);
            bool failed = false;
            byte[] result;
            try
            {
                result = this.meetingEvents.HandleQuery(sourceId, queryType, query);
            }
            catch
            {
                failed = true;
                throw;
            }
            finally
            {
                this.callTracker.EndCall(callId, failed);
            }
            // result is assigned only when the inner call returns. On an exception the method
            // leaves through the rethrow, so this line is reached only after success.
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool VerifyUser(string userId, string password, string tag, out string failureCause)
        {
            // A fixed id is passed, so every VerifyUser call shares one Management statistics
            // entry regardless of user.
            int callId = this.callTracker.BeginCall(-10000, CallKind.Management);
            bool failed = false;
            bool result;
            try
            {
                // failureCause comes straight from the inner authenticator. If that call throws,
                // the exception propagates to the caller.
                result = this.authenticator.VerifyUser(userId, password, tag, out failureCause);
            }
            catch
            {
                failed = true;
                throw;
            }
            finally
            {
                this.callTracker.EndCall(callId, failed);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ResolveToken(AgileIPE endPoint, int clientType, string token)
        {
            // Like VerifyUser, the fixed id -10006 gathers every token resolution into one
            // Management entry.
            int callId = this.callTracker.BeginCall(-10006, CallKind.Management);
            bool failed = false;
            string result;
            try
            {
                result = this.authenticator.ResolveToken(endPoint, clientType, token);
            }
            catch
            {
                failed = true;
                throw;
            }
            finally
            {
                this.callTracker.EndCall(callId, failed);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> ListPending(string userId)
        {
            // Tracked with kind DataServer, while ListCompleted uses DataClient.
            int callId = this.callTracker.BeginCall(-10004, CallKind.DataServer);
            bool failed = false;
            List<string> result;
            try
            {
                // With no online-user service set, an empty list is returned and the call is still
                // recorded as successful.
                if (this.onlineUserService == null)
                {
                    result = new List<string>();
                }
                else
                {
                    result = this.onlineUserService.ListPending(userId);
                }
            }
            catch
            {
                failed = true;
                throw;
            }
            finally
            {
                this.callTracker.EndCall(callId, failed);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> ListCompleted(string userId)
        {
            int callId = this.callTracker.BeginCall(-10005, CallKind.DataClient);
            bool failed = false;
            List<string> result;
            try
            {
                // Same null fallback as ListPending: a new empty list is returned, never null.
                if (this.onlineUserService == null)
                {
                    result = new List<string>();
                }
                else
                {
                    result = this.onlineUserService.ListCompleted(userId);
                }
            }
            catch
            {
                failed = true;
                throw;
            }
            finally
            {
                this.callTracker.EndCall(callId, failed);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Discard(string value)
        {
        }
    }
}
