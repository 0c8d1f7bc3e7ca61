using System.Collections.Generic;

using Message = SOLTADEX.Communication.Basic.Message;
using IMessageFilter = MessageFiltering.IMessageFilter;

namespace CompositeFiltering
{
    /// <summary>
    /// A filter chain which represents a call sequence.
    /// </summary>
    internal sealed class CompositeFilter : IMessageFilter
    {
        /// <summary>
        /// Stays null until SetChildren is called; CanPass on an enabled filter before that throws.
        /// </summary>
        private IList<IMessageFilter> children;
        private bool enabled;

        public void SetChildren(IList<IMessageFilter> filters)
        {
            children = filters ?? new List<IMessageFilter>();
        }
        public void SetEnabled(bool value)
        {
            enabled = value;
        }

        public bool GetEnabled()
        {
            return enabled;
        }

        /// <summary>
        ///  If any filter returned false, the result is false.
        /// </summary>
        public bool CanPass(Message message)
        {
            // A disabled composite lets every message through without asking any child.
            if (!enabled)
            {
                return true;
            }
            // Children run in list order and stop at the first refusal, so later filters are not
            // called for a rejected message.
            foreach (IMessageFilter e in children)
            {
                bool f = e.CanPass(message);
                if (!f)
                {
                    return false;
                }
            }
            // An enabled composite with no children passes everything.
            return true;
        }

        /// <summary>
        ///  If any filter returned false, the result is false.
        /// </summary>
        public bool CanSend(Message message)
        {
            if (!enabled)
            {
                return true;
            }
            // Same short-circuit rule as inbound, applied to the outbound check.
            foreach (IMessageFilter e in children)
            {
                bool f = e.CanSend(message);
                if (!f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
