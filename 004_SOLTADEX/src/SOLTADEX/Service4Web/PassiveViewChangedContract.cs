using SOLTADEX.Paint;


namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 视图变化的通知消息
    /// </summary>
    public class PassiveViewChangedContract :IBaseContract
    {
        /// <summary>
        /// 消息的接受者
        /// </summary>
        public string DestID { get; set; }
        /// <summary>
        /// 视图信息
        /// </summary>
        public IView View{get;set;}
    }
}
