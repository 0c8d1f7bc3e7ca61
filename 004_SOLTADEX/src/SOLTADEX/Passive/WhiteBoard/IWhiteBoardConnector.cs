using ESBasic;
using SOLTADEX.Paint;
using SOLTADEX.Contracts;
using System.Collections.Generic;
using System;
using System.Drawing;

namespace SOLTADEX.Passive.WhiteBoard
{
    /// <summary>
    /// Connector to a shared whiteboard that also manages courseware.
    /// </summary>
    public interface IWhiteBoardConnector : IMultimediaConnector, IDisposable
    {
        /// <summary>
        /// When true the user can view but not edit.
        /// </summary>
        bool WatchingOnly { get; set; }

        bool ContextMenuEnglish { get; set; }//右击菜单是否采用英文。（CEF必须采用英文）

        bool CoursewareEnabled { get; set; }

        bool DisplayPageBorder { get; set; }

        bool FocusOnNewViewByOther { get; set; }

        bool IsManager { get; set; }

        /// <summary>
        /// 设置好此参数，以后加载课件图像的PageSize就会参考此参数变化。
        /// </summary>
        Size PageSize { get; set; }

        bool AutoAdaptiveCoursewareImageSize { get; set; }

        /// <summary>
        /// Timeout used while content is loaded.
        /// </summary>
        int Timeout4LoadContent { get; set; }

        bool ToolBarVisiable { get; set; }

        Point CoursewareImageLocation { get; set; }

        Color BackgroundColor { get; set; }

        /// <summary>
        /// Must match the panel's LazyLoadCoursewareImage setting.
        /// </summary>
        bool LazyLoadCoursewareImage { get; set; }

        int GetPageCount();

        void NewPage();

        void RemovePage();

        void SetCurrentViewType(ViewType viewType);

        void SetFilledColor(Color filledColor);

        void SetLineColor(Color lineColor);

        void SetLineDash(bool lineDash);

        void SetLineWidth(int lineWidth);

        void SetTextBoxMinSize(Size minSize);

        void SetTextFormat(TextFont font);

        void SortH();

        void SortV();

        /// <summary>
        /// Switches the laser pointer and returns its new state.
        /// </summary>
        bool ChangeLaserPointerState();

        void RemoveView(Point location);

        void ClearCurrentPage();

        /// <summary>
        /// Returns the result of inserting the image, as a string.
        /// </summary>
        string InsertImageFromFile();

        void RotateImage(string imageViewID, RotateAngle angle);

        void RemoveSelectedViews();

        WhiteBoardZoomFactor ZoomFactor { get; set; }

        void UploadCourseware();

        void UploadCourseware(string coursewareFilePath);

        List<CoursewareItem> GetCoursewares();

        /// <summary>
        /// The file name is resolved on the server side.
        /// </summary>
        void OpenCourseware(string coursewareFileName);

        void OpenCoursewareFromUrl(string coursewareUrl);

        void CloseCurrentCourseware();

        void DeleteCourseware(string coursewareFileName);

        /// <summary>
        /// Handlers must wait for WorkSpace.LoadContent before they process the opened courseware.
        /// </summary>
        event CbGeneric<string> CoursewareOpened;//打开之后，自动抛出该事件。需要WorkSpace.LoadContent之后再进行处理。
    }
}
