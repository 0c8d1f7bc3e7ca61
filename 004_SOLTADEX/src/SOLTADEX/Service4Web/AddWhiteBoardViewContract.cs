using SOLTADEX.Paint;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 增加视图
    /// </summary>
    public class AddWhiteBoardViewContract : IBaseContract
    {
        /// <summary>
        /// 将会接受此消息的对象ID
        /// </summary>
        public string DestID { get; set; }

        /// <summary>
        /// 视图数据
        /// </summary>
        public IView View { get; set; }
    }
}
