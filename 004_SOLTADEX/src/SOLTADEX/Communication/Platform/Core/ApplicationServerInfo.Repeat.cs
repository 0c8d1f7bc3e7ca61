/*
 * Describes one application server on top of the ServerConfiguration settings it inherits. It adds
 * a state, start time, last update time, online user count and a computed address string. Anyone
 * can read State, but only SetState changes it, and SetState is internal to the assembly. The
 * other values are open get/set properties with no checks.
 */
using Localization;
using SOLTADEX.Communication.Basic;
using System;
using System.Runtime.CompilerServices;

namespace SOLTADEX.Communication.Platform.Core
{
    [Serializable]
    public class ApplicationServerInfo : ServerConfiguration 
    {
        private ApplicationServerState _State;
        private DateTime _StartTime;
        private DateTime _LastUpdateTime;
        private int _OnlineUserCount;

        /// <summary>
        /// Rebuilt on every read by formatting the inherited IP and Port into a format string
        /// fetched from ResourceCipher, so it always reflects their current values.
        /// </summary>
        public string Address => string.Format(ResourceCipher.ReadEmbeddedString(24056), this.IP, this.Port);

        public ApplicationServerState State
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _State;
            }
        }

        /// <summary>
        /// The only writer of _State, so code outside this assembly can read State but cannot
        /// change it.
        /// </summary>
        internal void SetState(ApplicationServerState state)
        {
            _State = state;
        }

        public DateTime StartTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _StartTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _StartTime = value;
            }
        }
        public DateTime LastUpdateTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _LastUpdateTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _LastUpdateTime = value;
            }
        }
        public int OnlineUserCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _OnlineUserCount;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _OnlineUserCount = value;
            }
        }
    }
}
