/*
 * Draws a local laser pointer that follows the mouse and a remote pointer at a given position onto
 * a paint panel. It also reports pointer movement and panel scrolling through events. The
 * constructor hooks the panel's Paint, MouseWheel and Scroll callbacks and starts a background
 * loop; every 100 ms while either pointer is shown, the loop asks the panel to refresh on its UI
 * thread, and each repaint runs DrawLaserPointer. Pointer events are raised asynchronously through
 * the EventSafeTrigger, while scroll events are raised synchronously. Dispose ends the loop, and
 * the panel handlers stay subscribed.
 */
using ESBasic;
using ESBasic.Helpers;
using SOLTADEX.Passive;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 用于白板的设备
    /// </summary>
    public class WorkSpaceDevice: IDisposable
    {
        System.Drawing.Color laserPointColor;
        System.Drawing.Color remoteLaserPointerColor;
        IPaintPanel windowSpacePanel;
        CoordinateTransformatter _ti;
        EventSafeTrigger eventSafeTrigger;
        /// <summary>
        /// Volatile so the loop thread sees the false written by Dispose; the loop exits after at
        /// most one more 100 ms sleep.
        /// </summary>
        volatile bool isNormalWork;

        /// <summary>
        /// The device draws the pointers on the panel, reports its scrolling, and repaints while a
        /// pointer is shown until Dispose.
        /// </summary>
        public WorkSpaceDevice(IPaintPanel panel, CoordinateTransformatter ti)
        {
            this.windowSpacePanel = panel;
            this._ti = ti;
            this.eventSafeTrigger = new EventSafeTrigger();
            // Every repaint of the panel, whether from the loop, RemoteLaserPointerPosition or
            // SetScrollPosition, draws the pointers through this handler.
            this.windowSpacePanel.Paint += new CbGeneric<ISysRender>(this.DrawLaserPointer);
            this.windowSpacePanel.MouseWheel += new CbGeneric<int>(this.OnWspScrollChanged);
            this.windowSpacePanel.Scroll += new CbGeneric(this.CallScrollEvent);
            this.isNormalWork = true;
            // A background thread does not keep the process alive if Dispose is never called.
            System.Threading.Thread loop = new System.Threading.Thread(new System.Threading.ThreadStart(this.TrackUpdatLoop));
            loop.IsBackground = true;
            loop.Start();
        }

        /// <summary>
        /// 如果白板上有滚动条并且激光笔处于使用状态，那么随着白板滚动条的滚动，激光笔会触发激光笔位置改变的事件。
        /// </summary>
        public event CbGeneric<Point> LaserPointerPositionChanged;

        /// <summary>
        /// 本地激光笔是否可见被改变了。
        /// </summary>
        public event CbGeneric<bool> LaserPointerVisibleChanged;

        /// <summary>
        /// 本地白板滚动位置改变了。
        /// </summary>
        public event CbGeneric<Point> WorkSpaceScrollPositionChanged;
        /// <summary>
        /// 如果白板滚动条改变，是否触发滚动条位置改变的事件
        /// </summary>
        public bool SpringEventWhenScrollWorkSpace
        {
            get;
            set;
        }        
        /// <summary>
        /// 激光笔是否可见
        /// </summary>
        public bool LaserPointerVisible
        {
            get 
            {
                return this.laserPointerVisible;
            }
            set 
            {
                // Returning on an equal value makes LaserPointerVisibleChanged fire only on a real
                // change.
                if (value == this.laserPointerVisible)
                {
                    return;
                }

                this.laserPointerVisible = value;
                this.eventSafeTrigger.ActionAsyn("", this.LaserPointerVisibleChanged, value);
            }
        }
        bool laserPointerVisible;
        /// <summary>
        /// 本地激光笔颜色
        /// </summary>
        public System.Drawing.Color LaserPointerColor
        {
            get { return laserPointColor; }
            set { laserPointColor = value; }
        }
        /// <summary>
        /// 远端激光笔的颜色
        /// </summary>
        public System.Drawing.Color RemoteLaserPointerColor
        {
            get { return remoteLaserPointerColor; }
            set { remoteLaserPointerColor = value; }
        }

        /// <summary>
        /// The wheel delta is ignored. The current AutoScrollPosition is reported only when
        /// SpringEventWhenScrollWorkSpace is true and a handler is attached.
        /// </summary>
        void OnWspScrollChanged(int notUsedValue)
        {
            if (this.SpringEventWhenScrollWorkSpace && this.WorkSpaceScrollPositionChanged != null)
            {
                this.WorkSpaceScrollPositionChanged(this.windowSpacePanel.AutoScrollPosition);
            }
        }

        private void CallScrollEvent()
        {
            if (this.SpringEventWhenScrollWorkSpace && this.WorkSpaceScrollPositionChanged != null)
            {
                this.WorkSpaceScrollPositionChanged(this.windowSpacePanel.AutoScrollPosition);
            }
        }
        /// <summary>
        /// 設置滚动条位置
        /// </summary>
        /// <param name="position"></param>
        public void SetScrollPosition(Point position)
        {
            if (this.windowSpacePanel.IsDisposed)
            {
                return;
            }

            // Runs on the panel's UI thread, because the scroll position and the transformer are
            // changed together before the refresh.
            this.windowSpacePanel.ActionOnUI((CbGeneric)delegate()
            {
                this.windowSpacePanel.AutoScrollPosition = position;
                // Scroll values are kept unscaled. For example, an X of 300 read back from the
                // panel, with a Scale of 1.5, gives an HScrollValue of 200; the int cast
                // truncates.
                this._ti.HScrollValue = (int)(this.windowSpacePanel.AutoScrollPosition.X / this._ti.Scale);
                this._ti.VScrollValue = (int)(this.windowSpacePanel.AutoScrollPosition.Y / this._ti.Scale);
                this.windowSpacePanel.Refresh();
            });
        }


        /// <summary>
        /// Last pointer position reported through LaserPointerPositionChanged, in translated
        /// coordinates; it starts at (0, 0).
        /// </summary>
        Point mousePosition;
        private void TrackUpdatLoop()
        {            
            while (this.isNormalWork)
            {
                // With no pointer shown, the loop only sleeps and triggers no repaint.
                if (this.LaserPointerVisible || this.remoteLaserPointerPosition.HasValue)
                {
                    this.RefreshWorkSpace();
                }
                
                System.Threading.Thread.Sleep(100);
            }
        }

        private void DrawLaserPointer(ISysRender graphics)
        {
            Point curCenter;
            // Reads the field once, so a concurrent change from the setter cannot alter it between
            // the HasValue check and Value.
            Point? remotePosition = this.remoteLaserPointerPosition;
            if (remotePosition.HasValue)
            {
                curCenter = remotePosition.Value;
                // Draws a 10×10 dot whose top-left corner is 6 pixels up and left of the position.
                // For example, a position of (100, 50) fills the box from (94, 44) to (104, 54).
                Rectangle rectR = new Rectangle(new Point(curCenter.X - 6, curCenter.Y - 6), new Size(10, 10));
                graphics.FillEllipse(this.remoteLaserPointerColor, rectR);
            }

            if (!this.LaserPointerVisible)
            {
                return;
            }

            // Converts the screen cursor to client coordinates. A cursor outside the panel's own
            // area, from (0, 0) to its size, draws no local dot and reports nothing.
            curCenter = this.windowSpacePanel.PointToClient(this.windowSpacePanel.GetCursorPosition());
            if (!new Rectangle(Point.Empty, this.windowSpacePanel.Bounds.Size).Contains(curCenter))
            {
                return;
            }

            // The translated point is used both for drawing and for the reported position.
            curCenter = this._ti.Translate(curCenter);
            Rectangle rect = new Rectangle(new Point(curCenter.X - 6, curCenter.Y - 6), new Size(10, 10));
            graphics.FillEllipse(this.laserPointColor, rect);
            // This is a movement threshold in summed X and Y distance. From (100, 50), a move to
            // (102, 51) sums to 3 and raises no event. A move to (103, 52) sums to 5, raises the
            // event and updates mousePosition.
            if (System.Math.Abs(curCenter.X - this.mousePosition.X) + System.Math.Abs(curCenter.Y - this.mousePosition.Y) <= 4)
            {
                return;
            }

            this.eventSafeTrigger.ActionAsyn("", this.LaserPointerPositionChanged, curCenter);
            this.mousePosition = curCenter;
        }

        Point? remoteLaserPointerPosition;
        /// <summary>
        /// 远程激光笔位置
        /// </summary>
        public Point? RemoteLaserPointerPosition
        {
            get 
            {
                return this.remoteLaserPointerPosition;
            }
            set
            {
                // Refreshes on every set, even with the same value; null removes the remote dot at
                // that repaint.
                this.remoteLaserPointerPosition = value;
                this.RefreshWorkSpace();
            }
        }
        /// <summary>
        /// 清除事件
        /// </summary>
        public void ClearEvent()
        {
            // Only the two pointer events are cleared; WorkSpaceScrollPositionChanged keeps its
            // handlers.
            this.LaserPointerPositionChanged = null;
            this.LaserPointerVisibleChanged = null;
        }

        /// <summary>
        /// Perform cleanup before GC operation.
        /// </summary>
        public void Dispose()
        {
            this.isNormalWork = false;
        }

        private void Refresh()
        {
            this.windowSpacePanel.Refresh();
        }

        private void RefreshWorkSpace()
        {
            // Skips marshaling a refresh to a panel that is already disposed.
            if (this.windowSpacePanel.IsDisposed)
            {
                return;
            }

            this.windowSpacePanel.ActionOnUI((CbGeneric)this.Refresh);
        }
    }
}
