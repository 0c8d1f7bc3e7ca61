/*
 * Keeps one MultimediaManager in a static field and hands it out, and creates web service objects
 * on request. The static constructor fills the field before any member runs. GetSingleton() reads
 * the field, and GetSingleton(bool) overwrites it.
 */
using App.Multimedia;
using SOLTADEX.Service4Web;
using MultimediaBridge;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// MultimediaManagerFacory创建多媒体管理器。
    /// </summary>
    public static class MultimediaManagerFactory
    {
        /// <summary>
        /// Shared manager, replaced each time GetSingleton(bool) is called.
        /// </summary>
        static MultimediaManager singleton;

        /// <summary>
        /// 获取单例的多媒体管理器。
        /// </summary>
        /// <returns>多媒体管理器。</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IMultimediaManager GetSingleton()
        {
            return MultimediaManagerFactory.singleton;
        }

        /// <summary>
        /// 获取单例的多媒体管理器。
        /// </summary>
        /// <param name="createNew">每次调用都会重新创建对象。</param>
        /// <returns>多媒体管理器。</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IMultimediaManager GetSingleton(bool createNew)
        {
            // createNew is never read. Each call builds a new manager and stores it, so later
            // GetSingleton() calls return the new one while earlier callers keep the old
            // reference.
            MultimediaManagerFactory.singleton =  new MultimediaManager();
            return MultimediaManagerFactory.singleton;
        }
        

        /// <summary>
        /// 创建OMCS WEB服务对象。
        /// </summary>
        /// <returns>WEB服务对象。</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ISoltadexService4Web CreateSoltadexService4Web()
        {
            // A new service object on each call; it is not cached.
            return new SoltadexWebService();
        }
        

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static MultimediaManagerFactory()
        {
            MultimediaManagerFactory.singleton = new MultimediaManager();
        }
    }
    
}
