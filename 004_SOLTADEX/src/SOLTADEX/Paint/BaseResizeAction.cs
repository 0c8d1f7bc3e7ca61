/*
 * Holds the shared state for move, resize and extend actions on a shape: the cursor to show, the
 * target view and that view's ID. Cursor and Target are NonSerialized, so after deserialization
 * they come back null while ViewID keeps its value, leaving ViewID as the only link back to the
 * target.
 */
using System;
using SOLTADEX.Passive;
using Annotations;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 形状变动(移动，缩放，和延伸)的基类
    /// </summary>
    [Serializable]
    public abstract class BaseResizeAction : IResizeAction
    {
        //光标
        [NonSerialized]
        private SoltadexCursor cs;
       
        //视图ID
        private string viewID;

        //视图
        [NonSerialized]
        private IView view;


        /// <summary>
        /// 光标
        /// </summary>
        [MemberTag]
        public SoltadexCursor Cursor
        {
            get { return this.cs; }
            set { this.cs = value; }
        }


        /// <summary>
        /// 视图ID
        /// </summary>
        public string ViewID
        {
            get { return this.viewID; }
            set { this.viewID = value; }
        }

        /// <summary>
        /// 视图
        /// </summary>
        [MemberTag]
        public IView Target
        {
            get { return this.view; }
            set { this.view = value; }
        }



    }
}
