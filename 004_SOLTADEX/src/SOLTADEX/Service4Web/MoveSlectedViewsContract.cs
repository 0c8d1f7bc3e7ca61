namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 移动
    /// </summary>
    public class MoveSlectedViewsContract : IBaseContract
    {
        /// <summary>
        /// 目标id
        /// </summary>
        public string  DestID{get;set;}

        /// <summary>
        ///将要移动的X方向的值
        /// </summary>
        public int DeltX{get;set;}

        /// <summary>
        /// 将要移动的Y方向的值
        /// </summary>
        public int DeltY{get;set;}
    }
}
