/*
 * Manages the scroll position and laser pointers of an IPaintPanel and carries updates between the
 * UI thread and subscribers. WorkSpaceScrollPositionChanged is raised on scroll only while
 * SpringEventWhenScrollWorkSpace is true. SetScrollPosition applies an incoming position on the UI
 * thread and copies it into the coordinate transformer. DrawLaserPointers paints a remote dot and,
 * when the local pointer is on, a dot under the cursor, and it reports cursor moves of more than 4
 * units asynchronously. RefreshLoop repaints every 100 ms while _running is set and a pointer is
 * showing, and Dispose clears _running to end that loop.
 */
namespace SOLTADEX.Paint
{
    #region Using Directives

    using ESBasic;
    using ESBasic.Helpers;
    using System;
    using System.Drawing;
    using SOLTADEX.Passive;

    #endregion Using Directives

    public class WorkSpaceDevice
        : IDisposable
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ESBasic.CbGeneric<System.Drawing.Point> _workSpaceScrollPositionChanged;
        /// <summary>
        /// Handlers are added and removed through a compare-and-swap loop, so concurrent subscribe
        /// and unsubscribe calls do not overwrite one another's delegate lists.
        /// </summary>
        public event ESBasic.CbGeneric<System.Drawing.Point> WorkSpaceScrollPositionChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add
            {
                ESBasic.CbGeneric<System.Drawing.Point> _f2 = this._workSpaceScrollPositionChanged;
                ESBasic.CbGeneric<System.Drawing.Point> _f3;
                do
                {
                    _f3 = _f2;
                    ESBasic.CbGeneric<System.Drawing.Point> _f4 = (ESBasic.CbGeneric<System.Drawing.Point>)System.Delegate.Combine(_f3, value);
                    // CompareExchange writes the combined delegate only if the field still holds
                    // _f3. If another thread changed the field, _f2 receives the newer value and
                    // the loop retries with it.
                    _f2 = System.Threading.Interlocked.CompareExchange(ref this._workSpaceScrollPositionChanged, _f4, _f3);
                }
                while ((object)_f2 != (object)_f3);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove
            {
                ESBasic.CbGeneric<System.Drawing.Point> _f5 = this._workSpaceScrollPositionChanged;
                ESBasic.CbGeneric<System.Drawing.Point> _f6;
                do
                {
                    _f6 = _f5;
                    // Delegate.Remove returns null when the last handler is removed, so the field
                    // returns to null and the null checks in the scroll handlers then skip the
                    // invoke.
                    ESBasic.CbGeneric<System.Drawing.Point> _f7 = (ESBasic.CbGeneric<System.Drawing.Point>)System.Delegate.Remove(_f6, value);
                    _f5 = System.Threading.Interlocked.CompareExchange(ref this._workSpaceScrollPositionChanged, _f7, _f6);
                }
                while ((object)_f5 != (object)_f6);
            }
        }
        /// <summary>
        /// False by default, so scrolling raises no event until a caller opts in.
        /// </summary>
        private bool _springEventWhenScrollWorkSpace = false;
        /// <summary>
        /// 在工作空间滚动时主动触发ScrollPosition状态同步事件	主动向远程客户端发送工作空间滚动条位置
        /// </summary>
        public bool SpringEventWhenScrollWorkSpace
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._springEventWhenScrollWorkSpace;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._springEventWhenScrollWorkSpace = value;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnScrollValueChanged(int scrollValue)
        {
            // Both conditions must hold, the flag set and at least one handler attached; otherwise
            // scrolling raises nothing.
            if (this._springEventWhenScrollWorkSpace && this._workSpaceScrollPositionChanged != null)
            {
                this._workSpaceScrollPositionChanged.Invoke(this._paintPanel.AutoScrollPosition);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnWorkSpaceScrolled()
        {
            // Sends the panel's current AutoScrollPosition, so subscribers receive both axes in
            // one call.
            if (this._springEventWhenScrollWorkSpace && this._workSpaceScrollPositionChanged != null)
            {
                this._workSpaceScrollPositionChanged.Invoke(this._paintPanel.AutoScrollPosition);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetScrollPosition(System.Drawing.Point position)
        {
            // Captured in a local so that the anonymous delegate below works on this instance when
            // it runs on the UI thread.
            WorkSpaceDevice device = this;
            // Skips the update once the panel is disposed, so no work is queued for a control that
            // no longer exists.
            if (this._paintPanel.IsDisposed)
            {
                return;
            }

            this._paintPanel.ActionOnUI(delegate 
            {
                // The position is assigned and then read back on the next lines, so the scroll
                // values come from what the panel holds after the assignment rather than from the
                // raw argument.
                device._paintPanel.AutoScrollPosition = position;
                // Divides panel pixels by Scale and truncates toward zero. For example,
                // AutoScrollPosition.X of -300 with Scale 1.5 gives HScrollValue -200, and X of
                // -301 with Scale 2 gives -150.5, which the cast turns into -150.
                device._coordinateTransformatter.HScrollValue = (int)(device._paintPanel.AutoScrollPosition.X / device._coordinateTransformatter.Scale);
                device._coordinateTransformatter.VScrollValue = (int)(device._paintPanel.AutoScrollPosition.Y / device._coordinateTransformatter.Scale);
                // Refresh runs after both scroll values change, so the repaint sees the updated
                // transformer.
                device._paintPanel.Refresh();
            });
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RefreshLoop()
        {
            // Polls while _running is true and repaints only while a local or remote pointer is
            // shown, so the dot follows a moving cursor without needing mouse events.
            while(this._running)
            {
                if (this._laserPointerVisible || this._remoteLaserPointerPosition.HasValue)
                {
                    this.RefreshPanel();
                }
                // The sleep sits outside the if, so the loop checks about 10 times a second even
                // when nothing is drawn, and it notices Dispose within about 100 ms.
                System.Threading.Thread.Sleep(100);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RefreshPanel()
        {
            // Callable from any thread, because the Refresh itself is handed to ActionOnUI.
            // Nothing is queued once the panel is disposed.
            if (!_paintPanel.IsDisposed)
            {
                _paintPanel.ActionOnUI(delegate { _paintPanel.Refresh(); });
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DrawLaserPointers(ISysRender sysRender)
        {
            // Copies the nullable field into a local once, so HasValue and Value read the same
            // snapshot even if another thread sets RemoteLaserPointerPosition meanwhile.
            Point? remotePosition = this._remoteLaserPointerPosition;
            if (remotePosition.HasValue)
            {
                // The remote point is drawn without Translate, so it must already be in the space
                // that local cursors reach after translation. The box is 10×10 and starts 6 units
                // up and left: a point at (100,50) gives a rectangle from (94,44) to (104,54).
                Rectangle point = new Rectangle(new Point(remotePosition.Value.X - 6, remotePosition.Value.Y - 6), new Size(10, 10));
                sysRender.FillEllipse(this._remoteLaserPointerColor, point);
            }
            if (_laserPointerVisible)
            {
                // Converts the screen cursor position into the panel's client coordinates.
                Point cursor = this._paintPanel.PointToClient(_paintPanel.GetCursorPosition());
                // Draws and reports only while the cursor lies inside a panel-sized rectangle at
                // the origin. Outside it, no dot appears, no event fires and
                // _lastLaserPointerPosition stays as it was.
                if (new Rectangle(Point.Empty, this._paintPanel.Bounds.Size).Contains(cursor))
                {
                    // After translation the same point is used both for drawing and for the
                    // reported position, so subscribers receive translated coordinates.
                    cursor = this._coordinateTransformatter.Translate(cursor);
                    Rectangle point = new Rectangle(new Point(cursor.X - 6, cursor.Y - 6), new Size(10, 10));
                    sysRender.FillEllipse(this._laserPointerColor, point);
                    // Manhattan distance from the last reported point. For example, a move from
                    // (10,10) to (13,12) gives 3+2=5, which is reported, while a move to (12,11)
                    // gives 3, which is not.
                    int distance = Math.Abs(cursor.X - _lastLaserPointerPosition.X) + Math.Abs(cursor.Y - _lastLaserPointerPosition.Y);
                    // Small moves are not lost, because the reference point stays fixed; several
                    // small steps add up until their total from that point passes 4.
                    if (distance > 4)
                    {
                        // The event is raised through ActionAsyn, so handlers run outside this
                        // draw call. The first argument is a string read from embedded resources
                        // and passed along with the event.
                        this._eventSafeTrigger.ActionAsyn<System.Drawing.Point>(Localization.ResourceCipher.ReadEmbeddedString(20582), this._laserPointerPositionChanged, cursor);
                        // Updated only after a report, so the threshold is measured from the last
                        // reported point and not from the last drawn one.
                        _lastLaserPointerPosition = cursor;
                    }
                }
            }
        }

        /// <summary>
        /// 本地激光笔的颜色
        /// </summary>
        public Color LaserPointerColor
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._laserPointerColor;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._laserPointerColor = value;
            }
        }

        /// <summary>
        /// 远程端激光笔的颜色
        /// </summary>
        public Color RemoteLaserPointerColor
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._remoteLaserPointerColor;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._remoteLaserPointerColor = value;
            }
        }

        /// <summary>
        /// Null means no remote pointer. A value draws the remote dot and keeps RefreshLoop
        /// repainting.
        /// </summary>
        private Point? _remoteLaserPointerPosition;
        /// <summary>
        /// 远程端激光笔的位置
        /// </summary>
        public Point? RemoteLaserPointerPosition
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _remoteLaserPointerPosition;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                _remoteLaserPointerPosition = value;
                // Repaints at once, also when set to null, so clearing the position removes the
                // remote dot without waiting for the loop.
                RefreshPanel();
            }
        }

        /// <summary>
        /// 是否调用端自己的鼠标位置来指示激光位置
        /// </summary>
        public bool LaserPointerVisible
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _laserPointerVisible;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // Compared before storing, so setting the same value again raises no event.
                bool changed = value != _laserPointerVisible;
                _laserPointerVisible = value;
                if (!changed)
                {
                    return;
                }
                // Handlers receive the new value asynchronously, and the field already holds that
                // value by the time they run.
                this._eventSafeTrigger.ActionAsyn<bool>(Localization.ResourceCipher.ReadEmbeddedString(20492), this._laserPointerVisibleChanged, value);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClearEvent()
        {
            // Drops every handler of both laser-pointer events at once;
            // WorkSpaceScrollPositionChanged subscriptions are kept.
            this._laserPointerPositionChanged = null;
            this._laserPointerVisibleChanged = null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Clearing _running ends RefreshLoop after its current sleep. Events, the panel and
            // all other fields are left as they are.
            this._running = false;
        }

        /// <summary>
        /// The panel is both the source of scroll positions and the target of every Refresh.
        /// </summary>
        private IPaintPanel _paintPanel;
        /// <summary>
        /// Receives the scroll values set in SetScrollPosition and translates cursor points in
        /// DrawLaserPointers.
        /// </summary>
        private CoordinateTransformatter _coordinateTransformatter;
        private EventSafeTrigger _eventSafeTrigger;

        /// <summary>
        /// volatile, so a RefreshLoop thread sees the false written by Dispose on another thread
        /// instead of a cached true.
        /// </summary>
        private volatile System.Boolean _running;
	
	
        /// <summary>
        /// 激光笔、鼠标指针的颜色
        /// </summary>
        private Color _laserPointerColor;



        private Color _remoteLaserPointerColor;
        

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ESBasic.CbGeneric<System.Drawing.Point> _laserPointerPositionChanged;

        /// <summary>
        /// Uses the same compare-and-swap add/remove as WorkSpaceScrollPositionChanged; ClearEvent
        /// can still set the field to null at any time.
        /// </summary>
        public event ESBasic.CbGeneric<System.Drawing.Point> LaserPointerPositionChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add
            {
                ESBasic.CbGeneric<System.Drawing.Point> _f2 = this._laserPointerPositionChanged;
                ESBasic.CbGeneric<System.Drawing.Point> _f3;
                do
                {
                    _f3 = _f2;
                    ESBasic.CbGeneric<System.Drawing.Point> _f4 = (ESBasic.CbGeneric<System.Drawing.Point>)System.Delegate.Combine(_f3, value);
                    _f2 = System.Threading.Interlocked.CompareExchange(ref this._laserPointerPositionChanged, _f4, _f3);
                }
                while ((object)_f2 != (object)_f3);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove
            {
                ESBasic.CbGeneric<System.Drawing.Point> _f5 = this._laserPointerPositionChanged;
                ESBasic.CbGeneric<System.Drawing.Point> _f6;
                do
                {
                    _f6 = _f5;
                    ESBasic.CbGeneric<System.Drawing.Point> _f7 = (ESBasic.CbGeneric<System.Drawing.Point>)System.Delegate.Remove(_f6, value);
                    _f5 = System.Threading.Interlocked.CompareExchange(ref this._laserPointerPositionChanged, _f7, _f6);
                }
                while ((object)_f5 != (object)_f6);
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ESBasic.CbGeneric<System.Boolean> _laserPointerVisibleChanged;

        /// <summary>
        /// Raised only when LaserPointerVisible actually changes value, with the new value as its
        /// argument.
        /// </summary>
        public event ESBasic.CbGeneric<System.Boolean> LaserPointerVisibleChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add
            {
                ESBasic.CbGeneric<System.Boolean> _f2 = this._laserPointerVisibleChanged;
                ESBasic.CbGeneric<System.Boolean> _f3;
                do
                {
                    _f3 = _f2;
                    ESBasic.CbGeneric<System.Boolean> _f4 = (ESBasic.CbGeneric<System.Boolean>)System.Delegate.Combine(_f3, value);
                    _f2 = System.Threading.Interlocked.CompareExchange(ref this._laserPointerVisibleChanged, _f4, _f3);
                }
                while ((object)_f2 != (object)_f3);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove
            {
                ESBasic.CbGeneric<System.Boolean> _f5 = this._laserPointerVisibleChanged;
                ESBasic.CbGeneric<System.Boolean> _f6;
                do
                {
                    _f6 = _f5;
                    ESBasic.CbGeneric<System.Boolean> _f7 = (ESBasic.CbGeneric<System.Boolean>)System.Delegate.Remove(_f6, value);
                    _f5 = System.Threading.Interlocked.CompareExchange(ref this._laserPointerVisibleChanged, _f7, _f6);
                }
                while ((object)_f5 != (object)_f6);
            }
        }

        /// <summary>
        /// Read by RefreshLoop on its own thread and by the draw code, and changed only through the
        /// LaserPointerVisible setter.
        /// </summary>
        private Boolean _laserPointerVisible;
        /// <summary>
        /// Last point sent through LaserPointerPositionChanged, in translated coordinates. It
        /// starts at (0,0), so the first report needs the cursor more than 4 units from the origin.
        /// </summary>
        private System.Drawing.Point _lastLaserPointerPosition;

		
    }
}
