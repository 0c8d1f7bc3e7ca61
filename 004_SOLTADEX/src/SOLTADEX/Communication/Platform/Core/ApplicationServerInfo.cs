/*
 * Holds the shared data for one application server, built on ServerConfiguration: an address
 * derived from IP and port, a state, a start time, a last-update time and the online user count.
 * The state can be read by anyone but changed only inside this assembly through SetState. The
 * class is marked Serializable so the whole record can be serialized as one object.
 */
using SOLTADEX.Communication.Basic;
using System;

namespace SOLTADEX.Communication.Platform.Core
{
    /// <summary>
    /// 表示提供应用服务的服务器共享的相关数据，包含状态，服务地址，启动时间，在线人数等等。
    /// </summary>
    [Serializable]
    public class ApplicationServerInfo : ServerConfiguration
    {
        /// <summary>
        /// 获取应用服务的地址
        /// </summary>
        public string Address
        {
            get
            {
                return string.Format("{0}:{1}", this.IP, this.Port);
            }
        }

        /// <summary>
        /// 应用服务的状态
        /// </summary>
        private ApplicationServerState sState;

        /// <summary>
        /// 获取应用服务的状态
        /// </summary>
        public ApplicationServerState State
        {
            get
            {
                return this.sState;
            }
        }

        
        ///<summary>
        ///set state
        ///</summary>
        internal void SetState(ApplicationServerState value)
        {
            // No check is made, so the last value written wins.
            this.sState = value;
        }


        /// <summary>
        /// 应用服务的启动时间
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// 获取或设置应用服务的启动时间
        /// </summary>
        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }
        

        /// <summary>
        /// 数据最后更新时间
        /// </summary>
        private DateTime lastUpdateTime;

        /// <summary>
        /// 获取或设置数据最后更新时间。
        /// </summary>
        public DateTime LastUpdateTime
        {
            get
            {
                return this.lastUpdateTime;
            }
            set
            {
                this.lastUpdateTime = value;
            }
        }
        

        /// <summary>
        /// 在线数量
        /// </summary>
        private int onlineCount;

        /// <summary>
        /// 获取或设置在线数量
        /// </summary>
        public int OnlineUserCount
        {
            get { return onlineCount; }
            // Stored as given, so zero or a negative number is kept unchanged.
            set { onlineCount = value; }
        }
    }
}
