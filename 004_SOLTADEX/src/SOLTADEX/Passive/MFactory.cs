/*
 * Public entry point that passes every call unchanged to MultimediaManagerFactory, which owns the
 * shared multimedia manager and creates the web service objects.
 */
using SOLTADEX.Service4Web;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// MultimediaManagerFacory创建多媒体管理器。
    /// </summary>
    public static class MFactory
    {
        /// <summary>
        /// 获取单例的多媒体管理器。
        /// </summary>
        /// <returns>多媒体管理器。</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IMultimediaManager GetSingleton()
        {
            // Returns whatever instance MultimediaManagerFactory currently holds; its static
            // constructor fills that instance before first use.
            return MultimediaManagerFactory.GetSingleton();
        }

        /// <summary>
        /// 获取单例的多媒体管理器。
        /// </summary>
        /// <param name="createNew">每次调用都会重新创建对象。</param>
        /// <returns>多媒体管理器。</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IMultimediaManager GetSingleton(bool createNew)
        {
            // Passes createNew on as given; the target replaces its stored manager on this call.
            return MultimediaManagerFactory.GetSingleton(createNew);
        }


        /// <summary>
        /// 创建OMCS WEB服务对象。
        /// </summary>
        /// <returns>WEB服务对象。</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ISoltadexService4Web CreateSoltadexService4Web()
        {
            return MultimediaManagerFactory.CreateSoltadexService4Web();
        }
    }

}
