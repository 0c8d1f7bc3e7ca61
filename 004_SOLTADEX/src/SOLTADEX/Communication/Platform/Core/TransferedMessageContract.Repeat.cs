/*
 * Defines three contracts that carry a raw byte message and details of where it should go.
 * TransferedMessageContract targets one user ID and is filled through setters after its empty
 * constructor. TransferedMessageContract2 targets a list of user IDs and takes all four values in
 * its constructor. TransferedDependentMessageContract replaces the post and busy options with a
 * posting token, a discard count and a DependOnPre flag. None of the properties validate input, so
 * null messages, null IDs and empty lists pass through unchanged.
 */
using SOLTADEX.Communication.Basic;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SOLTADEX.Communication.Platform.Core
{
    public class TransferedMessageContract 
    {
        private byte[] _Msg;
        private string _DestUserID;
        private bool _Post;
        private ActionTypeOnChannelIsBusy _Action;

        /// <summary>
        /// Leaves every field at its default until the setters are called: Msg and DestUserID are
        /// null, Post is false, and Action holds the enum's zero value.
        /// </summary>
        public TransferedMessageContract() {
        }

        /// <summary>
        /// the messge to be transfered.
        /// </summary>
        public byte[] Msg
        {
            // As on every accessor in these contracts, NoInlining stops the JIT from inlining the
            // getter, so it stays a separate method call.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Msg;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The array reference is kept as is, so later writes to the caller's array show
                // through Msg.
                _Msg = value;
            }
        }

        /// <summary>
        /// the userid of the message's destination.
        /// </summary>
        public string DestUserID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _DestUserID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _DestUserID = value;
            }
        }
        /// <summary>
        /// true, post the message; false, send the message. 
        /// </summary>
        public bool Post
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Post;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Post = value;
            }
        }
        /// <summary>
        /// The action when the Channel is Busy.
        /// </summary>
        public ActionTypeOnChannelIsBusy Action
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Action;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Action = value;
            }
        }
    }
    public class TransferedMessageContract2 
    {
        private byte[] _Msg;
        private List<string> _DestUserIDList;
        private bool _Post;
        private ActionTypeOnChannelIsBusy _Action;

        /// <summary>
        /// Takes all four values at construction; the arguments are not checked, so a null message
        /// or list is stored as null.
        /// </summary>
        public TransferedMessageContract2(byte[] _msg,List<string> dest,bool _post,ActionTypeOnChannelIsBusy ac)
        {
            // This new list is replaced by the dest assignment below. The object therefore keeps
            // the caller's own list rather than a copy, and changes the caller makes to it
            // afterwards are seen here.
            _DestUserIDList = new List<string>();
            this._Msg = _msg;
            this._DestUserIDList = dest;
            this._Post=_post;
            this._Action = ac;
        }

        public byte[] Msg
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Msg;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Msg = value;
            }
        }

        /// <summary>
        /// The setter swaps the whole list reference. Callers can also add or remove IDs through
        /// the getter, because the list itself is returned.
        /// </summary>
        public List<string> DestUserIDList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _DestUserIDList;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _DestUserIDList = value;
            }
        }
        public bool Post
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Post;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Post = value;
            }
        }
        public ActionTypeOnChannelIsBusy Action
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Action;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Action = value;
            }
        }
    }

    /// <summary>
    /// Unlike the other two contracts it has no Post or Action option. It carries a single
    /// destination plus Token4RecordPosting, DiscardPostingCount and DependOnPre, which default to
    /// null, zero and false.
    /// </summary>
    public class TransferedDependentMessageContract 
    {
        private byte[] _Msg;
        private string _DestUserID;
        private string _Token4RecordPosting;
        private int _DiscardPostingCount;
        private bool _DependOnPre;

        public byte[] Msg
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Msg;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Msg = value;
            }
        }

        public string DestUserID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _DestUserID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _DestUserID = value;
            }
        }
        public string Token4RecordPosting
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Token4RecordPosting;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Token4RecordPosting = value;
            }
        }
        /// <summary>
        /// An unchecked int, so zero and negative values are stored as given.
        /// </summary>
        public int DiscardPostingCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _DiscardPostingCount;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _DiscardPostingCount = value;
            }
        }
        public bool DependOnPre
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _DependOnPre;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _DependOnPre = value;
            }
        }
    }
}
