/*
 * Connects to a remote owner's desktop video stream, renders decoded frames into an IDesktopPanel,
 * and forwards local keyboard, mouse and wheel input to the owner through meetingClient as
 * serialized contracts. InitDesktopPanel swaps panels, moving the event subscriptions and
 * rebuilding the render region. GetRenderRegion2 keeps myRenderRegion, wRate and hRate in step
 * with the draw mode, panel size and video size, and GetHisPoint later uses them to turn panel
 * points into video pixels. Panel input leaves only while connected and not watching-only; the
 * public Send methods check watching-only alone. A successful connect can install a keyboard hook,
 * which disconnect removes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using ESBasic;
using SOLTADEX.Contracts;
using SOLTADEX.Passive.Core;

namespace SOLTADEX.Passive.RemoteDesktop
{
    public class DynamicDesktopConnector : VideoConnector, IVideoConnector
    {
        #region 构造
        public DynamicDesktopConnector()
        {
            // Marks this connector as the desktop device type; the same value is passed with every
            // command it sends.
            this.multimediaDeviceType = MultimediaDeviceType.Desktop;
        }

        /// <summary>
        /// Raised when an allow-control notification arrives, with ownerUserId as the argument.
        /// </summary>
        public event CbGeneric<string> OwnerAllowControlChanged;
        #endregion

        #region Property


        /// <summary>
        /// Owner是否允许操作桌面。注意其与WatchingOnly的区别：只有OwnerAllowControl为true的前提下，WatchingOnly的属性设置才有效果。 
        /// </summary>
        [Category("SOLTADEX")]
        [Description("Owner是否允许操作桌面。注意其与WatchingOnly的区别：只有OwnerAllowControl为true的前提下，WatchingOnly的属性设置才有效果。")]
        public bool OwnerAllowControl { get { return this.allowControl; } }

        /// <summary>
        /// 是否仅仅允许查看远程桌面，但是不能进行操作。注意：该属性用于guest端控制，前提是Owner端的AllowControl必须为true，才有效；否则，即使WatchingOnly为false，仍然不能操作桌面。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("是否仅仅允许查看远程桌面，但是不能进行操作。注意：该属性用于guest端控制，前提是Owner端的AllowControl必须为true，才有效；否则，即使WatchingOnly为false，仍然不能操作桌面。")]
        public bool WatchingOnly
        {
            get { return this.watchingOnly; }
            set { this.watchingOnly = value; }
        }

        /// <summary>
        /// 是否在远程桌面上显示Owner的鼠标光标。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("是否在远程桌面上显示Owner的鼠标光标。")]
        public bool ShowMouseCursor
        {
            get { return this.showMouseCursor; }
            set { this.showMouseCursor = value; }
        }
        /// <summary>
        /// 获取远程桌面鼠标的当前位置。
        /// </summary>
        public Point MouseCursorLocation
        {
            get { return this.cursorLoaction; }
        }
        /// <summary>
        /// 视频图像绘制模式
        /// </summary>
        [Category("SOLTADEX")]
        [Description("视频图像绘制模式。")]
        public VideoDrawMode VideoDrawMode
        {
            get { return this.videoDrawMode; }
            set 
            {
                this.videoDrawMode = value;
                // Setting the mode rebuilds the region at once, so drawing and coordinate mapping
                // follow the new mode immediately.
                this.myRenderRegion = this.GetRenderRegion(this.videoDrawMode);
            }
        }

       
        /// <summary>
        /// Wraps GetRenderRegion2 and, when a region results, sends it to the GPU renderer after
        /// the panel translates it. A null result leaves the renderer's region as it was.
        /// </summary>
        Rectangle? GetRenderRegion(VideoDrawMode drawMode)
        {            
            Rectangle? region = this.GetRenderRegion2(drawMode);
            if (region != null)
                this.ChangeRenderRegion(this.desktopPanel.Translate4GpuRender(region.Value));

            return region;
        }

        Rectangle? GetRenderRegion2(VideoDrawMode drawMode)
        {
            // Null when any size is unknown or zero, which also keeps the ratio divisions below
            // from dividing by zero.
            if (this.desktopPanel == null || this.VideoSize == Size.Empty || this.desktopPanel.Size.Width == 0 || this.desktopPanel.Size.Height == 0)
                return null;
            if (drawMode == VideoDrawMode.Fill || drawMode == VideoDrawMode.ScaleToFill)
            {
                // The rates are video pixels per panel pixel on each axis; for a 1280x720 video in
                // a 640x480 panel they are 2.0 and 1.5.
                this.wRate = this.VideoSize.Width * 1.0f / this.desktopPanel.Size.Width;
                this.hRate = this.VideoSize.Height * 1.0f / this.desktopPanel.Size.Height;

                return new Rectangle(new Point(0, 0), this.desktopPanel.Size); //填满；变形
            }
            else if (drawMode == VideoDrawMode.Origin)
            {
                // Native size at the scroll offset. The rates are not updated, since GetHisPoint
                // does not use them in this mode.
                return new Rectangle(this.desktopPanel.AutoScrollPosition, this.VideoSize); //原大
            }

            Size sourceSize = this.VideoSize;
            float widthRate = (float)this.desktopPanel.Size.Width / sourceSize.Width;
            float heightRate = (float)this.desktopPanel.Size.Height / sourceSize.Height;

            // Exact float comparison; for example, 1280x720 in 640x360 gives 0.5 on both axes and
            // rates of 2.
            if (widthRate == heightRate) //完全匹配
            {
                this.wRate = (1.0f / widthRate);
                this.hRate = this.wRate;
                return new Rectangle(new Point(0,0), this.desktopPanel.Size);
            }
            // Width is the tighter fit. Example: a 1280x720 video in a 640x480 panel gives
            // widthRate 0.5 and heightRate about 0.667, so the rate is 2, the height is 360 and
            // the region is (0, 60, 640, 360), with 60-pixel bars above and below.
            if (widthRate < heightRate) //以宽度为准:
            {
                this.wRate = 1.0f / widthRate;
                this.hRate = this.wRate;

                int height = (int)(widthRate * sourceSize.Height);

                return new Rectangle(0, (this.desktopPanel.Size.Height - height) / 2, this.desktopPanel.Size.Width, height);
            }
            else  //以高度为准:
            {
                // Height is the tighter fit: the region spans the panel height and is centred
                // horizontally.
                this.wRate = 1.0f / heightRate;
                this.hRate = this.wRate;

                int width = (int)(heightRate * sourceSize.Width);

                return new Rectangle((this.desktopPanel.Size.Width - width) / 2, 0, width, this.desktopPanel.Size.Height);
            }
        }


        /// <summary>
        /// 是否使用键盘钩子。
        /// </summary>
        public bool KeyboardHookUsed
        {
            get { return this.hookKeyboard; }
            set { this.hookKeyboard = value; }
        }
        /// <summary>
        /// Owner端桌面数量
        /// </summary>
        public int OwnerDesktopCount { get { return this.ownerDesktopCount; } }
        #endregion
        #region 公开方法
        /// <summary>
        /// Turns auto-scroll on only in Origin mode. In Origin mode with a known video size, it
        /// also makes the scrollable area the video size, scrolls to the top-left and runs the
        /// size-change logic.
        /// </summary>
        void PrepairDesktopPanel()
        {
            if (this.desktopPanel != null)
                this.SetAutoScrollOnUI();

            if (this.videoDrawMode != VideoDrawMode.Origin)
                return;

            if (this.desktopPanel != null && this.VideoSize != Size.Empty)
            {
                this.ResetScrollOnUI();
                this.WhenSizeChanged();
            }
        }

        private void InitDesktopPanel(IDesktopPanel panel)
        {
            
            // Passing the same panel changes nothing, so its handlers are never attached twice.
            if (this.desktopPanel == panel) return;
            //------------------------------
            if (this.desktopPanel != null)
            {
                // The old panel's image is cleared and its nine handlers are detached, so it stops
                // feeding input to the owner.
                this.desktopPanel.ClearImage();
                // Removal with a new delegate instance works because C# delegates compare equal by
                // target and method.
                this.desktopPanel.KeyDown -= new CbGeneric<int>(this.WhenKeyDown);
                this.desktopPanel.PreviewKeyDown -= new CbGeneric<int, bool>(this.WhenKeyDownEX);
                this.desktopPanel.KeyUp -= new CbGeneric<int>(this.WhenKeyUp);
                this.desktopPanel.MouseWheel -= new CbGeneric<int>(this.WhenMouseWheel);
                this.desktopPanel.MouseDown -= new CbGeneric<bool, Point>(this.WhenMouseDown);
                this.desktopPanel.MouseUp -= new CbGeneric<bool, Point>(this.WhenMouseUp);
                this.desktopPanel.MouseMove -= new CbGeneric<Point>(this.WhenMouseMove);
                this.desktopPanel.Scroll -= new CbGeneric(this.WhenScroll);
                this.desktopPanel.SizeChanged -= new CbGeneric(this.WhenSizeChanged);
            }
            this.desktopPanel = panel;
            if (this.desktopPanel != null)
            {
                this.desktopPanel.KeyDown += new CbGeneric<int>(this.WhenKeyDown);
                this.desktopPanel.PreviewKeyDown += new CbGeneric<int, bool>(this.WhenKeyDownEX);
                this.desktopPanel.KeyUp += new CbGeneric<int>(this.WhenKeyUp);
                this.desktopPanel.MouseWheel += new CbGeneric<int>(this.WhenMouseWheel);
                this.desktopPanel.MouseDown += new CbGeneric<bool, Point>(this.WhenMouseDown);
                this.desktopPanel.MouseUp += new CbGeneric<bool, Point>(this.WhenMouseUp);
                this.desktopPanel.MouseMove += new CbGeneric<Point>(this.WhenMouseMove);
                this.desktopPanel.Scroll += new CbGeneric(this.WhenScroll);
                this.desktopPanel.SizeChanged += new CbGeneric(this.WhenSizeChanged);

                // Sets up scrolling for the current mode, then builds the render region for the
                // new panel.
                this.PrepairDesktopPanel();
                this.myRenderRegion = this.GetRenderRegion(this.videoDrawMode);
            }

            if (this.Connected) //正在连接服务器的话    
            {
                // While connected, the hardware decoder is pointed at the new panel's window, or
                // at IntPtr.Zero when the panel was removed.
                this.ChangeDxva2HWND(this.desktopPanel == null ? IntPtr.Zero : this.desktopPanel.GetWindowHandle());
            }
        }       

        /// <summary>
        /// 设置显示的Viewer.
        /// </summary>
        /// <param name="newPanel"></param>
        public void SetViewer(IDesktopPanelBox newPanel)
        {
            // Uses the box's inner panel.
            this.SetViewer(newPanel.GetInnerPanel());
        }

        /// <summary>
        /// 设置显示的Viewer.
        /// </summary>
        /// <param name="newPanel"></param>
        public void SetViewer(IDesktopPanel newPanel)
        {
            this.InitDesktopPanel(newPanel);
        }

        /// <summary>
        /// Attached to PreviewKeyDown but empty; keys are forwarded from KeyDown and KeyUp.
        /// </summary>
        private void WhenKeyDownEX(int keyValue, bool isShiftTabOrArrowKey)
        {
        }

        #endregion
        #region protected

        /// <summary>
        /// Records the owner's allow-control flag, hands machine type, output and video size to the
        /// base overload, and reads the desktop count from Tag. When Tag is empty or not an
        /// integer, the count keeps its value (1 initially). The keyboard hook is installed only
        /// when control is allowed, the viewer is not watching-only and hookKeyboard is set.
        /// </summary>
        protected override void OnConnectSucceed(ConnectResponseContract contract)
        {
            this.allowControl = contract.AllowControl;
            this.OnConnectSucceed(contract.MachineType, contract.Output, contract.VideoSize);

            int ownerDesktopCount = 1;
            if (!string.IsNullOrEmpty(contract.Tag) && int.TryParse(contract.Tag, out ownerDesktopCount))
                this.ownerDesktopCount = ownerDesktopCount;

            if (!this.allowControl || this.watchingOnly || !this.hookKeyboard)
                return;

            this.keyHookInstalled = true;
            // OnHookedKey receives hooked key changes. The hook itself is installed through the
            // panel's ActionOnUI, and this step is skipped when there is no panel.
            Ui.Dispatcher.AddKeyHandler(new Action<int, bool>(this.OnHookedKey));
            this.desktopPanel?.ActionOnUI(() => Ui.Dispatcher.InstallHook());
        }

        protected override void OnDisconnect()
        {
            base.OnDisconnect();
            this.desktopPanel?.ClearImage();

            // Only a connect that installed the hook leads to removal. Clearing the flag first
            // means a repeated disconnect does nothing beyond the base call and the image clear.
            if (!this.keyHookInstalled)
                return;

            this.keyHookInstalled = false;
            Ui.Dispatcher.RemoveKeyHandler(new Action<int, bool>(this.OnHookedKey));
            this.desktopPanel?.ActionOnUI(() => Ui.Dispatcher.UninstallHook());
        }

        /// <summary>
        /// After the base handles the new video size, scroll settings and the region are rebuilt
        /// because both depend on VideoSize.
        /// </summary>
        protected override void Prepair(Size vSize)
        {
            base.Prepair(vSize);
            this.PrepairDesktopPanel();
            this.myRenderRegion = this.GetRenderRegion(this.videoDrawMode);
        }

        /// <summary>
        /// Recomputes the region and copies it into rect when one exists; otherwise rect keeps the
        /// caller's value. Returns the panel's window handle, or IntPtr.Zero when there is no
        /// panel.
        /// </summary>
        protected override IntPtr GetWindowHandle(ref Rectangle rect)
        {
            if (this.desktopPanel == null)
                return IntPtr.Zero;

            this.myRenderRegion = this.GetRenderRegion(this.videoDrawMode);
            if (this.myRenderRegion.HasValue)
                rect = this.myRenderRegion.Value;

            return this.desktopPanel.GetWindowHandle();
        }

        protected override void PrepairRendering(bool useGpuRendering)
        {
            // Runs at most once; serves as a null check.
            while (this.desktopPanel != null)
            {
                this.desktopPanel.PrepairRendering(useGpuRendering);
                break;
            }
        }

        protected override void DrawFrame(byte[] decoded)
        {
            if (this.desktopPanel != null && this.myRenderRegion.HasValue)
            {
                // The owner's cursor location goes along only when watching-only and cursor
                // display are both on, and real-time parameters only when DisplayVideoParameters
                // is set. Frames are dropped while no region exists.
                this.desktopPanel.DrawImage(decoded, this.VideoSize, this.myRenderRegion.Value, this.DisplayVideoParameters ? this.GetRTVideoParameters() : null,
                    (this.watchingOnly && this.showMouseCursor) ? this.MouseCursorLocation : (Point?)null);
            }
        }

        protected override void OnNotifyReceived(string ownerID, MultimediaDeviceType deviceType, int notifyType, byte[] content)
        {
            // Only the allow-control notify type is handled.
            if (notifyType != NOTIFY_ALLOW_CONTROL_CHANGED)
                return;

            // Reads the first byte of content, with nonzero meaning true; BitConverter throws on
            // null or empty content.
            this.allowControl = BitConverter.ToBoolean(content, 0);
            this.OwnerAllowControlChanged?.Invoke(this.ownerUserId);
        }
        #endregion

        #region private
        /// <summary>
        /// Command type codes sent to the owner through meetingClient.SendCommand.
        /// </summary>
        const int NOTIFY_KEYBOARD = 1;
        const int NOTIFY_MOUSE_PRESS = 2;
        const int NOTIFY_MOUSE_MOVED = 3;
        const int NOTIFY_MOUSE_WHEEL = 4;
        const int NOTIFY_OUTPUT_CHANGED = 11;
        const int NOTIFY_DESKTOP_ENCODE_QUALITY_CHANGED = 12;
        const int NOTIFY_DESKTOP_INDEX_CHANGED = 17;
        const int NOTIFY_GO_HOME = 21;
        const int NOTIFY_GO_BACK = 22;
        const int NOTIFY_OPEN_APPLIST = 23;
        /// <summary>
        /// Compared with incoming notify types in OnNotifyReceived; never sent.
        /// </summary>
        const int NOTIFY_ALLOW_CONTROL_CHANGED = 2;
        /// <summary>
        /// Alt key code. Its key-down is not forwarded from the panel unless the keyboard hook is
        /// enabled.
        /// </summary>
        const int VK_MENU = 18;

        /// <summary>
        /// True only between a connect that installed the keyboard hook and the next disconnect.
        /// </summary>
        bool keyHookInstalled = false;
        int ownerDesktopCount = 1;
        bool allowControl = false;

        bool watchingOnly = false;
        bool showMouseCursor = false;
        Rectangle? myRenderRegion = null;//最新的绘制区域
        /// <summary>
        /// Multiplied by a panel offset in GetHisPoint to give a video-pixel coordinate, e.g. 2
        /// when a 640-pixel-wide region shows 1280 video pixels.
        /// </summary>
        float wRate;//远程控制时，从远程桌面坐标到控件上坐标的转换比例
        float hRate;
        VideoDrawMode videoDrawMode = VideoDrawMode.Scale;
        bool hookKeyboard = false;

        IDesktopPanel desktopPanel;
        /// <summary>
        /// Set in Origin mode on each size change: true when the video is taller than the panel.
        /// </summary>
        bool needScroll = false;
        /// <summary>
        /// Last panel point sent as a move, shared with SendMouseMove.
        /// </summary>
        Point lastMousePoint = new Point();
        IContainer components;

        /// <summary>
        /// Key handler for the installed hook, so Alt passes through it unfiltered. It applies the
        /// same connected and watching-only checks as the panel handlers.
        /// </summary>
        void OnHookedKey(int keyValue, bool down)
        {
            if (!this.Connected || this.watchingOnly) return;

            byte[] content = PropertySerialization.Serializer.GetInstance().Serialize<KeyboardCommandContract>(new KeyboardCommandContract(down, keyValue));
            this.meetingClient.SendCommand(this.ownerUserId, this.MultimediaDeviceType, NOTIFY_KEYBOARD, content);
        }

        void WhenKeyDown(int keyValue)
        {
            if (!this.Connected || this.watchingOnly) return;

            // Without the hook, Alt key-downs from the panel are dropped; the matching key-up is
            // still sent.
            if (!this.hookKeyboard && keyValue == VK_MENU)
                return;

            // The key code and pressed state are serialized into a KeyboardCommandContract and
            // sent to the owner.
            byte[] content = PropertySerialization.Serializer.GetInstance().Serialize<KeyboardCommandContract>(new KeyboardCommandContract(true, keyValue));
            this.meetingClient.SendCommand(this.ownerUserId, this.MultimediaDeviceType, NOTIFY_KEYBOARD, content);
        }

        void WhenKeyUp(int keyValue)
        {
            if (!this.Connected || this.watchingOnly) return;

            byte[] content = PropertySerialization.Serializer.GetInstance().Serialize<KeyboardCommandContract>(new KeyboardCommandContract(false, keyValue));
            this.meetingClient.SendCommand(this.ownerUserId, this.MultimediaDeviceType, NOTIFY_KEYBOARD, content);
        }

        void WhenMouseWheel(int wheelDelta)
        {
            if (!this.Connected || this.watchingOnly) return;


            byte[] content = PropertySerialization.Serializer.GetInstance().Serialize<MouseWheelContract>(new MouseWheelContract(wheelDelta));
            this.meetingClient.SendCommand(this.ownerUserId, this.MultimediaDeviceType, NOTIFY_MOUSE_WHEEL, content);
        }

        void WhenScroll()
        {
            // Keeps the Origin-mode region's offset equal to the new scroll position.
            this.myRenderRegion = this.GetRenderRegion(this.VideoDrawMode);
        }

        void WhenSizeChanged()
        {
            // Origin mode only refreshes needScroll. Other modes rebuild the region and push it to
            // both the panel's image rectangle and the GPU renderer.
            if (this.videoDrawMode == VideoDrawMode.Origin)
            {
                this.needScroll = this.VideoSize.Height > this.desktopPanel.Size.Height;
                return;
            }

            this.myRenderRegion = this.GetRenderRegion(this.videoDrawMode);
            if (this.myRenderRegion.HasValue)
            {
                this.desktopPanel.SetImageRect(this.myRenderRegion.Value);
                this.ChangeRenderRegion(this.desktopPanel.Translate4GpuRender(this.myRenderRegion.Value));
            }
        }        


        void WhenMouseDown(bool leftButton, Point p)
        {
            if (!this.Connected || this.watchingOnly)
                return;

            Point location = this.GetHisPoint(p);
            // Only points inside 0..VideoSize on both axes, bounds inclusive, are sent; clicks on
            // the centring bars map outside and are dropped.
            if (location.X >= 0 && location.Y >= 0 && location.X <= this.VideoSize.Width && location.Y <= this.VideoSize.Height)
            {
                byte[] content = PropertySerialization.Serializer.GetInstance().Serialize<MousePressCommandContract>(new MousePressCommandContract(true, leftButton, location));
                // Press and release share NOTIFY_MOUSE_PRESS; the contract's first flag tells them
                // apart.
                this.meetingClient.SendCommand(this.ownerUserId, this.MultimediaDeviceType, NOTIFY_MOUSE_PRESS, content);
            }
        }


        void WhenMouseUp(bool leftButton, Point p)
        {
            if (!this.Connected || this.watchingOnly)
                return;

            Point location = this.GetHisPoint(p);
            if (location.X > this.VideoSize.Width || location.Y > this.VideoSize.Height)
                return;


            byte[] content = PropertySerialization.Serializer.GetInstance().Serialize<MousePressCommandContract>(new MousePressCommandContract(false, leftButton, location));
            this.meetingClient.SendCommand(this.ownerUserId, this.MultimediaDeviceType, NOTIFY_MOUSE_PRESS, content);
        }

        void WhenMouseMove(Point p)
        {
            if (!this.Connected || this.watchingOnly)
                return;

            // Manhattan distance from the last sent point. From (10, 10), a move to (12, 12) gives
            // 4 and is skipped, while (13, 12) gives 5 and goes through.
            int dMove = System.Math.Abs(p.X - lastMousePoint.X) + System.Math.Abs(p.Y - lastMousePoint.Y);
            if (dMove <= 4)
                return;

            Point hisPoint = this.GetHisPoint(p);
            if (hisPoint.X < 0 || hisPoint.Y < 0 || hisPoint.X > this.VideoSize.Width || hisPoint.Y > this.VideoSize.Height)
                return;

            byte[] content = PropertySerialization.Serializer.GetInstance().Serialize<MouseMoveContract>(new MouseMoveContract(hisPoint));
            this.meetingClient.SendCommand(this.ownerUserId, this.MultimediaDeviceType, NOTIFY_MOUSE_MOVED, content);
            // Updated only after a send, so small moves add up until they pass the threshold.
            this.lastMousePoint = p;
        }



        /// <summary>
        /// Converts a panel point to video pixels. Non-Origin modes subtract the region's corner
        /// and scale, so (320, 240) in region (0, 60, 640, 360) with rates of 2 gives (640, 360).
        /// Origin mode subtracts the scroll position. With no region the result is (0, 0).
        /// </summary>
        Point GetHisPoint(Point localPoint)
       {
           if (this.videoDrawMode != VideoDrawMode.Origin)
           {
               if (!this.myRenderRegion.HasValue)
                   return new Point(0, 0);

               return new Point((int)((localPoint.X - this.myRenderRegion.Value.X) * this.wRate), (int)((localPoint.Y - this.myRenderRegion.Value.Y) * this.hRate));
           }
           else //原大
           {
               return new Point(localPoint.X - this.desktopPanel.AutoScrollPosition.X, localPoint.Y - this.desktopPanel.AutoScrollPosition.Y);
           }
        }

        #region 发送控制命令
        /// <summary>
        /// Sent only while connected; the loop runs at most once. The payload is BitConverter
        /// bytes: one for the bool here and four for the ints in the next two methods.
        /// </summary>
        public void ChangeOwnerOutput(bool output)
        {
            while (this.Connected)
            {
                this.meetingClient.SendCommand(this.OwnerID, this.MultimediaDeviceType, NOTIFY_OUTPUT_CHANGED, BitConverter.GetBytes(output));
                break;

            }
        }

        public void ChangeOwnerDesktopEncodeQuality(int quality)
        {
            if (!this.Connected)
                return;

            this.meetingClient.SendCommand(this.OwnerID, this.MultimediaDeviceType, NOTIFY_DESKTOP_ENCODE_QUALITY_CHANGED, BitConverter.GetBytes(quality));
        }

        public void ChangeOwnerDesktopIndex(int desktopIndex)
        {
            if (!this.Connected)
                return;

            this.meetingClient.SendCommand(this.OwnerID, this.MultimediaDeviceType, NOTIFY_DESKTOP_INDEX_CHANGED, BitConverter.GetBytes(desktopIndex));
        }

        /// <summary>
        /// The public Send methods check only watchingOnly, not Connected, and expect coordinates
        /// already in video pixels.
        /// </summary>
        public void SendMouseOperation(Point location, bool leftButton, bool down)
        {
            if (this.watchingOnly)
                return;
            if (location.X > this.VideoSize.Width || location.Y > this.VideoSize.Height)
                return;


            byte[] content = PropertySerialization.Serializer.GetInstance().Serialize<MousePressCommandContract>(new MousePressCommandContract(down, leftButton, location));
            this.meetingClient.SendCommand(this.ownerUserId, this.MultimediaDeviceType, NOTIFY_MOUSE_PRESS, content);
        }

        public void SendKeyOperation(int keyValue, bool down)
        {
            if (this.watchingOnly)
                return;

            byte[] content = PropertySerialization.Serializer.GetInstance().Serialize<KeyboardCommandContract>(new KeyboardCommandContract(down, keyValue));
            this.meetingClient.SendCommand(this.ownerUserId, this.MultimediaDeviceType, NOTIFY_KEYBOARD, content);
            
        }

        public void SendMouseMove(Point location)
        {
            if (this.watchingOnly)
                return;

            // Uses the same threshold and the same lastMousePoint as the panel handler.
            int dMove = System.Math.Abs(location.X - lastMousePoint.X) + System.Math.Abs(location.Y - lastMousePoint.Y);
            if (dMove <= 4)
                return;

            if (location.X <= this.VideoSize.Width && location.Y <= this.VideoSize.Height)
            {
                byte[] content = PropertySerialization.Serializer.GetInstance().Serialize<MouseMoveContract>(new MouseMoveContract(location));
                this.meetingClient.SendCommand(this.ownerUserId, this.MultimediaDeviceType, NOTIFY_MOUSE_MOVED, content);
            }

            // Stored even when the point lies beyond the video and nothing was sent.
            this.lastMousePoint = location;
        }
        public void SendMouseWheelOperation(int wheelDelta)
        {
            if (this.watchingOnly)
                return;

            byte[] content = PropertySerialization.Serializer.GetInstance().Serialize<MouseWheelContract>(new MouseWheelContract(wheelDelta));
            this.meetingClient.SendCommand(this.ownerUserId, this.MultimediaDeviceType, NOTIFY_MOUSE_WHEEL, content);
        }

        /// <summary>
        /// Navigation commands carry no payload. Each loop runs at most once, so they are sent only
        /// while connected.
        /// </summary>
        public void CtrlGoToMainDesktop()
        {
            while(this.Connected)
            {
                this.meetingClient.SendCommand(this.OwnerID, this.MultimediaDeviceType, NOTIFY_GO_HOME, null);
                break;
            }
        }

        public void CtrlGoBack()
        {
            while (this.Connected)
            {
                this.meetingClient.SendCommand(this.OwnerID, this.MultimediaDeviceType, NOTIFY_GO_BACK, null);
                break;
            }
        }

        public void CtrlGoToRunningAppList()
        {            
            if (!this.Connected)
                return;

            this.meetingClient.SendCommand(this.OwnerID, this.MultimediaDeviceType, NOTIFY_OPEN_APPLIST, null);
        }
        #endregion
        #endregion
        #region IDisposable 成员
        /// <summary>
        /// Disposes components when disposing and it is non-null; the loop runs at most once. The
        /// base call always runs afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {           
            while(disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
                break;
            }
            base.Dispose(disposing);
        }
        #endregion  

        #region Components管理
        void InitializeComponent()
        {
        }
        #endregion

        /// <summary>
        /// Both helpers hand their panel property changes to the panel's ActionOnUI instead of
        /// setting them directly.
        /// </summary>
        private void SetAutoScrollOnUI()
        {
            this.desktopPanel.ActionOnUI(new CbGeneric(this.DoAutoScrollChanged));
        }

        private void ResetScrollOnUI()
        {
            this.desktopPanel.ActionOnUI(new CbGeneric(this.DoScollChanged));
        }

        private void DoAutoScrollChanged()
        {
            this.desktopPanel.AutoScroll = this.videoDrawMode == VideoDrawMode.Origin;
        }

        /// <summary>
        /// Makes the scrollable area exactly the video size and scrolls back to the top-left.
        /// </summary>
        private void DoScollChanged()
        {           
            this.desktopPanel.AutoScrollMinSize = new Size(this.VideoSize.Width, this.VideoSize.Height);
            this.desktopPanel.AutoScrollPosition = new Point(0, 0);
        }
    }
}
