using ESBasic;

namespace SOLTADEX.Passive.WhiteBoard
{
    /// <summary>
    /// 使用模式：WhiteBoardPanel-->CoursewarePanel-->WhiteBoardPanel-->...-->WhiteBoardPanel
    ///          最后的WhiteBoardPanel在CoursewarePanel移除一个页面后，将退变成CoursewarePanel。
    /// </summary>
    public interface IWhiteBoardPanel
    {
        /// <summary>
        /// The handler must clear and redraw, because courseware images replace the current
        /// drawing.
        /// </summary>
        event CbGeneric<ISysRender> DrawFirst;//需要GUI实现系统绘制（画课件图像时必须删除当前画图数据重画）

        /// <summary>
        /// Must equal the connector's value, or the canvas shows the last page.
        /// </summary>
        bool LazyLoadCoursewareImage { get; set; }//必须设置为连接器的值，不然画布会返回最后一页

        bool IsDisposed { get; }

        bool CoursewareUsed { get; }

        Paint.WorkSpaceDevice WorkSpaceDevice { get; }

        void ChangeWhiteBoardState(Paint.Page page, bool enabled);

        void SetCursorState(SoltadexCursor cursor);

        void RefreshWhiteboard();

        void DisplayErrorMessage(string msg);

        void ClearWork();

        void Initialize4CoursewarePanel();

        /// <summary>
        /// Loads a work into a courseware panel for the given room.
        /// </summary>
        void SetWork4CoursewarePanel(string roomID,Paint.Work work);
    }

}
