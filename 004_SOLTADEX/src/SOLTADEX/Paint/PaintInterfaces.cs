/*
 * Defines the contracts of the paint model: a work holds pages, a page holds views, and a view is
 * one drawable shape. Views raise per-property change events keyed by a string, and IWork repeats
 * those same events with a leading page int. IResizeAction links hit testing to resizing:
 * HotPointTest produces it, and ResizeView, Resize, DrawOnResizing and the ViewResized callback
 * consume it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ESBasic;
using SOLTADEX.Passive;


namespace SOLTADEX.Paint
{
    /// <summary>
    /// A grabbed resize handle, carrying the view it belongs to, that view's ID and the cursor
    /// shape tied to the handle.
    /// </summary>
    public interface IResizeAction
    {
        IView Target { get; }
        String ViewID { get; }
        SoltadexCursor Cursor { get; }
    }

    /// <summary>
    /// One page's view collection, with selection, z-order, hit testing and drawing. Mutators that
    /// take springEvent pair by name with an event, such as TopMost with ViewTopMost, ResizeView
    /// with ViewResized and Clear with PageCleared.
    /// </summary>
    public interface IPage : IDisposable
    {
        event CbGeneric<int> ViewChanged;
        event CbView ViewClicked;
        event CbView ViewAddedByOther;
        int ViewCount { get; }
        Rectangle? Boundary { get; set; }
        IList<IView> SelectedViewList { get; }
        IView ReferenceView { get; }
        bool DisplayBorder { get; set; }
        event CbView ViewAdded;
        event CbViewID ViewRemoved;
        event CbViewsMoved ViewsMoved;
        event CbViewID ViewTopMost;
        event CbViewID ViewBotMost;
        event CbViewID ViewTopStep;
        event CbViewID ViewBotStep;
        event CbViewResized ViewResized;
        event CbViewID PictureViewSetAsBackImage;
        event CbGeneric<int> PageCleared;

        void OnNewView(IView view);
        void OnRemoveView(string viewID);
        void OnMoveViews(ICollection<string> views, int deltX, int deltY);
        string NewView(IView view);
        void RemoveView(string viewID);
        void MoveSlectedViews(int deltX, int deltY);
        void RemoveSelectedViews();
        void SelectAll();
        void SelectNone();
        void SortH(int centerY);
        void SortV(int centerX);
        string ResizeView(IResizeAction action, Point endPt, bool springEvent);
        void TopMost(string viewID, bool springEvent);
        void BottomMost(string viewID, bool springEvent);
        void TopStep(string viewID, bool springEvent);
        void BottomStep(string viewID, bool springEvent);
        void SetPictureViewAsBackImage(string viewID, bool springEvent);
        void Clear(bool springEvent);
        void SetLineColor4SelectedViews(Color color);
        void SetFilledColor4SelectedViews(Color color);
        void SetLineWidth4SelectedViews(float lineWidth);
        void SetLineDash4SelectedViews(bool lineDash);
        void SetTextFont4SelectedViews(TextFont font);
        void SubscribeAllViewsEvents();
        /// <summary>
        /// Page-level counterpart of IView.HotPointTest; the IResizeAction it returns is what
        /// ResizeView later takes together with the end point.
        /// </summary>
        IResizeAction HotPointTest(Point pt);
        IView GetView(string viewID);
        IView HitTest(Point pt);
        void Draw(ISysRender g);
        void Print(ISysRender g);
        void ClickRightMouseButton(Point pt);
        /// <summary>
        /// Takes the same panel and coordinate transformer that IView.OnClick takes, plus
        /// ctrlKeyUsed, the same flag that GroupChoose takes for rectangle selection.
        /// </summary>
        void ClickAt(IPaintPanel panel, Point pt, bool ctrlKeyUsed, CoordinateTransformatter transformatter);
        void GroupChoose(Rectangle rect, bool ctrlKeyUsed);
        Rectangle GetBoundary();
        List<IView> GetAllViews();
        Page CopyAndClearEventHandler();
    }

    /// <summary>
    /// One shape on a page. Most style values appear twice, once as a property and once as a SetX
    /// method (FilledColor and SetFilledColor, for example), and each has a matching XChanged event
    /// whose first argument is a string. Clone comes from ICloneable and returns object, so callers
    /// must cast the result back to IView.
    /// </summary>
    public interface IView : ICloneable, IDisposable
    {
        event CbGeneric<string, Color> FilledColorChanged;
        event CbGeneric<string, Color> LineColorChanged;
        event CbGeneric<string, bool> LineDashChanged;
        event CbGeneric<string, float> LineWidthChanged;
        event CbGeneric<string, bool> SelectedChanged;
        event CbGeneric<string, TextFont> TextFontChanged;
        event CbGeneric<string, string> ContentChanged;

        ViewType ViewType { get; }
        bool CheckBoundary { get; set; }
        Color FilledColor { get; set; }
        void SetFilledColor(Color color);
        Color LineColor { get; set; }
        void SetLineColor(Color color);
        float LineWidth { get; set; }
        void SetLineWidth(float width);
        bool LineDash { get; set; }
        void SetLineDash(bool isDash);
        TextFont TextFont { get; set; }
        void SetTextFont(TextFont font);
        string Content { get; set; }
        void SetContent(string content);
        string ID { get; set; }
        Point Center { get; }
        Rectangle Bounds { get; }
        bool Selected { get; set; }
        Color Color4Moving { get; set; }
        Rectangle? CanvasBoundary { get; set; }
        bool AllowRotate { get; }

        bool Contains(Point pt);
        void Draw(ISysRender g);
        void Move(int deltX, int deltY);
        void Resize(IResizeAction action, Point ptNow);
        void Rotate(RotateAngle angle);
        /// <summary>
        /// Moving previews take start and ptNow, so the drag offset is ptNow minus start: start
        /// (10,10) and ptNow (15,12) give (5,2), in the same deltX, deltY form that Move takes.
        /// </summary>
        void DrawOnMoving(ISysRender g, Point start, Point ptNow);
        void DrawOnResizing(IResizeAction action, ISysRender g, Point ptNow);
        IResizeAction HotPointTest(Point pt);
        void OnClick(IPaintPanel panel, CoordinateTransformatter transformatter);
        Rectangle GetInflateRegion(Point start, Point ptNow);
    }

    /// <summary>
    /// A multi-page work with a current page that Next, Prev and SetCurrentPage change. It also
    /// inherits IWorkInputs and keeps string tags per int tag type through SetTag and GetTag.
    /// </summary>
    public interface IWork : IWorkInputs
    {
        event CbGeneric<int> ViewChanged;
        event CbGeneric<int, List<string>> ViewChangedPassive;
        event CbGeneric<int, string> ViewRemovedPassive;
        Page CurrentPage { get; }
        int PageCount { get; }
        int CurrentPageIndex { get; }
        String Name { get; set; }
        Object NonSerializedTag { get; set; }
        /// <summary>
        /// C# takes default arguments from the static type at the call site, so calling NewPage()
        /// through IWork passes springEvent true whatever default the implementing class declares.
        /// </summary>
        Page NewPage(bool springEvent = true);
        void RemovePage(int pageID);
        void SetCurrentPage(int index, bool springEvent = true);
        void SetTag(int tagType, string tag);
        string GetTag(int tagType);
        void Next();
        void Prev();
        void Save(string path);
        Page GetPage(int index);
        void SubscribeViewEventInPage();
        void SubscribePageEvent();
        void Clear(bool springEvent = true);

        event CbView ViewAdded;
        event CbViewID ViewRemoved;
        event CbViewsMoved ViewsMoved;
        event CbViewID ViewTopMost;
        event CbViewID ViewBotMost;
        event CbViewID ViewTopStep;
        event CbViewID ViewBotStep;
        event CbViewRotated ViewRotated;
        event CbViewResized ViewResized;
        event CbViewID PictureViewSetAsBackImage;
        event CbGeneric<IWork, int, string, bool> TagChanged;//参1：IWork；参2：tagType；参3: tag; 参4：springEvent
        event CbGeneric<int, bool> PageRemoved;
        event CbPage PageAdded;
        event CbGeneric<int> PageCleared;
        event CbGeneric WorkCleared;
        event CbGeneric<int, bool> CurrentPageIndexChanged;

        /// <summary>
        /// These are IView's change events again with a leading int added, so CbGeneric&lt;string,
        /// Color&gt; becomes CbGeneric&lt;int, string, Color&gt;.
        /// </summary>
        event CbGeneric<int, string, Color> FilledColorChanged;
        event CbGeneric<int, string, Color> LineColorChanged;
        event CbGeneric<int, string, bool> LineDashChanged;
        event CbGeneric<int, string, float> LineWidthChanged;
        event CbGeneric<int, string, TextFont> TextFontChanged;
        event CbGeneric<int, string, string> ContentChanged;
    }

    /// <summary>
    /// The explicit values fix the int behind each name, so casting 1 to ElbowType gives
    /// Horizontal, and changing a value changes what every int conversion yields.
    /// </summary>
    public enum ElbowType
    {
        Vertical = 0, Horizontal = 1
    }
}
