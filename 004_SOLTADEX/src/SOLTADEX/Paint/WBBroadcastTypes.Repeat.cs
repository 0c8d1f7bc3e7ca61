/*
 * Holds one integer code for each kind of whiteboard broadcast: view additions, removals and
 * edits, text changes, picture rotation and background, page actions, laser pointer moves, scroll
 * moves and tag changes. Each code lives in a private field that starts at 0 and is read and
 * written through a matching property with no checks. Nothing here assigns a nonzero value, so
 * every code equals 0 until a caller sets it, and two kinds can share a code unless callers keep
 * them distinct.
 */
using SOLTADEX.Passive;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using ESBasic;
using ESBasic.Loggers;


namespace SOLTADEX.Paint
{
    public class WBBroadcastTypes: BaseInformationTypes
    {
        #region 广播类型

        //添加/删除/调整多个View的大小、位置、颜色属性
        private int m_AddView = 0;
        /// <summary>
        /// Like m_AddView, this and the other view-edit fields start at 0, and each keeps whatever
        /// its property last stored.
        /// </summary>
        private int m_RemoveView = 0;
        private int m_MoveViews = 0;
        private int m_ResizeView = 0;
        private int m_TopMost = 0;
        private int m_BottomMost = 0;
        private int m_TopMove = 0;
        private int m_BottomMove = 0;
        private int m_ChangeFilledColor = 0;
        private int m_ChangeLineWidth = 0;
        private int m_ChangeLineDash = 0;
        private int m_ChangeLineColor = 0;

        //文本
        private int m_ChangeTextFont = 0;
        /// <summary>
        /// Pairs with m_ChangeTextFont as the text group; only the ChangeContent property reads or
        /// writes it.
        /// </summary>
        private int m_ChangeContent = 0;

        //图片
        private int m_Rotate = 0;
        /// <summary>
        /// This is the only field whose name has an extra underscore; its property is
        /// PictureViewSetAsBackImage.
        /// </summary>
        private int m_PictureView_SetAsBackImage = 0;

        //页面，添加，删除，清空
        private int m_RemovePage = 0;
        private int m_AddPage = 0;
        private int m_ClearWork = 0;
        private int m_ClearPage = 0;
        private int m_CurrentPageIndexChanged = 0;

        //指示笔
        private int m_LaserPointerPositionChanged = 0;

        //白板滚动条
        private int m_ScrollPositionChanged = 0;

        //更换工作
        private int m_TagChanged = 0;

        #endregion


        /// <summary>
        /// The getter and setter pass the value straight through with no range check, so a negative
        /// number or a value already used by another property is stored as given.
        /// </summary>
        public int AddView
        {
            get
            {
                return m_AddView;
            }
            set
            {
                m_AddView = value;
            }
        }

        public int RemoveView
        {
            get
            {
                return m_RemoveView;
            }
            set
            {
                m_RemoveView = value;
            }
        }

        /// <summary>
        /// MoveViews is plural while ResizeView is singular, but each is a single int, not a count
        /// or a list.
        /// </summary>
        public int MoveViews
        {
            get
            {
                return m_MoveViews;
            }
            set
            {
                m_MoveViews = value;
            }
        }

        public int ResizeView
        {
            get
            {
                return m_ResizeView;
            }
            set
            {
                m_ResizeView = value;
            }
        }

        /// <summary>
        /// TopMost, BottomMost, TopMove and BottomMove each have their own field, so setting one
        /// leaves the others unchanged.
        /// </summary>
        public int TopMost
        {
            get
            {
                return m_TopMost;
            }
            set
            {
                m_TopMost = value;
            }
        }

        public int BottomMost
        {
            get
            {
                return m_BottomMost;
            }
            set
            {
                m_BottomMost = value;
            }
        }

        public int TopMove
        {
            get
            {
                return m_TopMove;
            }
            set
            {
                m_TopMove = value;
            }
        }

        public int BottomMove
        {
            get
            {
                return m_BottomMove;
            }
            set
            {
                m_BottomMove = value;
            }
        }

        /// <summary>
        /// The four style codes that follow map one to one onto m_ChangeFilledColor,
        /// m_ChangeLineWidth, m_ChangeLineDash and m_ChangeLineColor.
        /// </summary>
        public int ChangeFilledColor
        {
            get
            {
                return m_ChangeFilledColor;
            }
            set
            {
                m_ChangeFilledColor = value;
            }
        }

        public int ChangeLineWidth
        {
            get
            {
                return m_ChangeLineWidth;
            }
            set
            {
                m_ChangeLineWidth = value;
            }
        }

        public int ChangeLineDash
        {
            get
            {
                return m_ChangeLineDash;
            }
            set
            {
                m_ChangeLineDash = value;
            }
        }

        public int ChangeLineColor
        {
            get
            {
                return m_ChangeLineColor;
            }
            set
            {
                m_ChangeLineColor = value;
            }
        }

        public int ChangeTextFont
        {
            get
            {
                return m_ChangeTextFont;
            }
            set
            {
                m_ChangeTextFont = value;
            }
        }

        public int ChangeContent
        {
            get
            {
                return m_ChangeContent;
            }
            set
            {
                m_ChangeContent = value;
            }
        }

        /// <summary>
        /// Setting RemovePage and then AddPage to the same number, for example 7, stores 7 in both,
        /// because the class does not reject the clash.
        /// </summary>
        public int RemovePage
        {
            get
            {
                return m_RemovePage;
            }
            set
            {
                m_RemovePage = value;
            }
        }

        public int AddPage
        {
            get
            {
                return m_AddPage;
            }
            set
            {
                m_AddPage = value;
            }
        }

        public int ClearWork
        {
            get
            {
                return m_ClearWork;
            }
            set
            {
                m_ClearWork = value;
            }
        }

        public int ClearPage
        {
            get
            {
                return m_ClearPage;
            }
            set
            {
                m_ClearPage = value;
            }
        }

        public int CurrentPageIndexChanged
        {
            get
            {
                return m_CurrentPageIndexChanged;
            }
            set
            {
                m_CurrentPageIndexChanged = value;
            }
        }

        /// <summary>
        /// This stores into m_LaserPointerPositionChanged only; no position data is kept here, just
        /// this integer.
        /// </summary>
        public int LaserPointerPositionChanged
        {
            get
            {
                return m_LaserPointerPositionChanged;
            }
            set
            {
                m_LaserPointerPositionChanged = value;
            }
        }

        public int ScrollPositionChanged
        {
            get
            {
                return m_ScrollPositionChanged;
            }
            set
            {
                m_ScrollPositionChanged = value;
            }
        }

        /// <summary>
        /// TagChanged is last in the fields' declaration order; the picture properties below belong
        /// to fields declared earlier but are placed after it.
        /// </summary>
        public int TagChanged
        {
            get
            {
                return m_TagChanged;
            }
            set
            {
                m_TagChanged = value;
            }
        }
        /// <summary>
        /// Reads and writes m_Rotate, which is declared with the picture fields; the order of the
        /// properties has no effect on behavior.
        /// </summary>
        public int Rotate
        {
            get
            {
                return m_Rotate;
            }
            set
            {
                m_Rotate = value;
            }
        }

        /// <summary>
        /// The property name drops the underscore of m_PictureView_SetAsBackImage, so code that
        /// refers to this value by name must use PictureViewSetAsBackImage.
        /// </summary>
        public int PictureViewSetAsBackImage
        {
            get
            {
                return m_PictureView_SetAsBackImage;
            }
            set
            {
                m_PictureView_SetAsBackImage = value;
            }
        }
    }
}
