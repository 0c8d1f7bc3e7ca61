/*
 * Holds the shared state of a view's resize action: its cursor, the owning view's ID and a direct
 * reference to the target view. Cursor and Target are NonSerialized, so after deserialization only
 * ViewID keeps its value and the owning view must assign the other two again.
 */
using System;
using SOLTADEX.Passive;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 基元视图的缩放操作，该类为视图类的字段，不是actionManager的字段;
    /// 都是作为某个view的属性 不能实例化切换获取
    /// </summary>
    [Serializable]
    public abstract class BaseResizeAction : IResizeAction
    {
        /// <summary>
        /// 鼠标光标，该属性不用序列化 
        /// </summary>
        [NonSerialized]
        private SoltadexCursor _cursor;
        [Annotations.HiddenFromDesigner]
        public SoltadexCursor Cursor //由基元实现类赋值
        {
            get { return _cursor; }
            set { _cursor = value; }
        }

        /// <summary>
        /// 所属基元的ID
        /// </summary>
        private string _viewID;
        public string ViewID //由基元实现类赋值
        {
            get { return _viewID; }
            set { _viewID = value; }
        }

        /// <summary>
        /// 目标基元，该字段不用序列化，它是action的字段，不是只能通过组合获得target view，可以通过ID方式实现
        /// </summary>
        [NonSerialized]
        private IView _target;
        /// <summary>
        /// Null after deserialization until reassigned; ViewID is the serialized link back to the
        /// view.
        /// </summary>
        [Annotations.HiddenFromDesigner]
        public IView Target //由基元实现类赋值
        {
            get { return _target; }
            set { _target = value; }
        }
    }
}
