/*
 * Builds server instances through one static entry point, with no state of its own except a single
 * flag. The three CreateMultimediaServer overloads all construct the same MultimediaServer2 type
 * and pass that flag first. They differ only in which arguments the caller supplies: the listening
 * port and verifier always, an optional WebSocket security option, and optionally the cluster
 * server's address, port and this server's cluster ID. CreateSoltadexPlatformServer is separate
 * and builds the platform proxy from a port alone.
 */
using System;
using System.Net.WebSockets;
using SOLTADEX.ClusterPlatform;

namespace SOLTADEX.Server
{
    /// <summary>
    /// 创建多媒体服务器的工厂接口。
    /// </summary>
    public static class MultimediaServerFactory
    {
        /// <summary>
        /// Starts as false and is not reassigned anywhere in this class, so every server built here
        /// receives false as its first constructor argument.
        /// </summary>
        static bool AppRunningInWindows = false;


        /// <summary>
        /// 运行一个新的多媒体服务实例。运行之后，客户端可以立即连入进行通信。
        /// </summary>
        /// <param name="port">多媒体服务的监听端口。</param>
        /// <param name="wssOption">进行WebSocket安全访问的选项配置参数。如果客户端与服务器的通信是非加密的，则设置为null。</param>
        /// <param name="userVerifier">用户合法性验证器。用户登录服务器的时候，将会根据用户输入的用户名及密码，回调UserAccessVerifier函数进行合法性验证</param>
        /// <param name="securityLogEnabled">是否输出安全日志</param>
        /// <param name="logger">日志记录器</param>
        /// <exception cref="Exception">抛出绑定端口失败异常。可能是端口冲突导致绑定失败。</exception>
        public static IMultimediaServer CreateMultimediaServer(int port, IUserVerifier userVerifier, WssOption wssOption = null,  bool securityLogEnabled = false, ESBasic.Loggers.IAgileLogger logger = null)
        {
            // The empty server ID, null cluster IP and port 0 fill the slots that the cluster
            // overload fills from its acmsIP, acmsPort and currentServerID parameters.
            return new App.MultimediaServer.MultimediaServer2(AppRunningInWindows, wssOption, "", null, 0, port, userVerifier, securityLogEnabled, logger);
        }



        /// <summary>
        /// 运行一个新的多媒体服务实例。运行之后，客户端可以立即连入进行通信。
        /// </summary>
        /// <param name="port">多媒体服务的监听端口。</param>
        /// <param name="userVerifier">用户合法性验证器。用户登录服务器的时候，将会根据用户输入的用户名及密码，回调UserAccessVerifier函数进行合法性验证</param>
        /// <param name="securityLogEnabled">是否输出安全日志</param>
        /// <param name="logger">日志记录器</param>
        /// <exception cref="Exception">抛出绑定端口失败异常。可能是端口冲突导致绑定失败。</exception>
        public static IMultimediaServer CreateMultimediaServer(int port, IUserVerifier userVerifier, bool securityLogEnabled = false, ESBasic.Loggers.IAgileLogger logger = null)
        {
            // Identical to the first overload called with wssOption set to null.
            return new App.MultimediaServer.MultimediaServer2(AppRunningInWindows, null, "", null, 0, port, userVerifier, securityLogEnabled, logger);
        }


        /// <summary>
        /// 运行一个新的多媒体服务实例，并且连入多媒体服务自动发现集群（ACMS），一旦发现在线的自动发现集群服务器，本服务器将自动加入该集群连入消息交换服务器。
        /// 运行登录该构造函数初始化的多媒体服务，将尝试连入ACMS服务器，如果ACMS关闭，则认为本服务器最先启动，则立即以ACMS服务器接管本服务器启动，并监视端口：ACMSPort。
        /// </summary>
        /// <param name="acmsIP">自动发现集群服务器的IP地址。</param>
        /// <param name="acmsPort">自动发现集群服务器的端口。</param>
        /// <param name="userVerifier">用户合法性验证器。用户登录本集群的某个服务器的时候，将会根据用户输入的用户名及密码，回调UserAccessVerifier函数进行合法性验证</param>
        /// <param name="currentServerID">本服务器在集群中的自定义名称。该名称在整个集群中必须保持全局唯一。如果传入的为空字符串，则系统随机生成一个GUID名称。</param>
        /// <param name="currentServerPort">本服务的监听端口。</param>
        /// <param name="wssOption">进行WebSocket安全访问的选项配置参数。如果客户端与服务器的通信是非加密的，则设置为null。</param>
        /// <param name="securityLogEnabled">是否输出安全日志</param>
        /// <param name="logger">日志记录器</param>
        /// <exception cref="Exception">抛出绑定端口失败异常。可能是端口冲突导致绑定失败。</exception>
        public static IMultimediaServer CreateMultimediaServer(string acmsIP, int acmsPort, string currentServerID, int currentServerPort, IUserVerifier userVerifier, WssOption wssOption = null, bool securityLogEnabled = false, ESBasic.Loggers.IAgileLogger logger = null)
        {
            // The constructor takes its arguments in a different order from this method's
            // parameters. The order is wssOption, then currentServerID, acmsIP, acmsPort, and only
            // then currentServerPort, so keep the positions aligned when editing.
            return new App.MultimediaServer.MultimediaServer2(AppRunningInWindows, wssOption, currentServerID, acmsIP, acmsPort, currentServerPort, userVerifier, securityLogEnabled, logger);
        }

        #region 支持集群
        /// <summary>
        /// 运行自动发现集群服务器。可以同时运行多个自动发现集群服务器，以实现高可用性。
        /// 自动发现集群服务器的监听端口是固定的，在任何服务器（包括集群服务器、消息交换服务器）中必须一致，否则无法互相发现。监听端口可以在BasicParams.ACMSPORT静态变量中配置。
        /// </summary>
        /// <param name="platformServerPort">自动发现集群服务器的监听端口。</param>
        /// <exception cref="Exception">抛出绑定端口失败异常。可能是端口冲突导致绑定失败。</exception>
        public static ISoltadexPlatformServer CreateSoltadexPlatformServer(int platformServerPort)
        {
            // Uses only the given port; the Windows flag and the multimedia server settings play
            // no part here.
            return new App.ClusterProxy.PlatformServerProxy(platformServerPort);
        }
        #endregion
    }
}
