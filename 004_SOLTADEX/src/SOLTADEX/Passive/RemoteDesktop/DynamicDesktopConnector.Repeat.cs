/*
 * Connects to a remote owner's desktop video stream, draws the decoded frames into a desktop
 * panel, and forwards local keyboard, mouse and wheel input to the owner as serialized command
 * contracts. SetViewer hooks the panel's input and layout events and computes the draw region.
 * CreateDrawRegion keeps that region and the xZoom and yZoom factors in step with the panel size,
 * the video size and the draw mode, and DrawPoint2ImgPoint later uses them to map panel points
 * into video pixels. Panel input goes out only while connected and not watching-only. A successful
 * connect may register a global key handler, which disconnecting removes, and owner notifications
 * update whether control is allowed.
 */
using System;
using ESBasic;
using SOLTADEX.Passive;
using System.Drawing;
using SOLTADEX.Passive.Core;
using System.ComponentModel;
using SOLTADEX.Contracts;
using InputSimulation;

namespace SOLTADEX.Passive.RemoteDesktop
{
    public class DynamicDesktopConnector : VideoConnector, IVideoConnector
    {
        /// <summary>
        /// Key code that the panel's key-down handler drops when the keyboard hook is not in use;
        /// key-up for the same code is still forwarded.
        /// </summary>
        private const int AltKeyValue = 18;

        /// <summary>
        /// Set when OnConnectSucceed registers SendKey with the input simulator, so OnDisconnect
        /// unregisters and resets only after a matching registration.
        /// </summary>
        private bool eventedFinished;
        /// <summary>
        /// Backing delegate for the OwnerAllowControlChanged event; OnNotifyReceived invokes it
        /// with the destination owner ID.
        /// </summary>
        private CbGeneric<string> ownerAllowControlChanged;

        /// <summary>
        /// Taken from the connect response, then overwritten by each allow-control notification.
        /// </summary>
        private bool ownerAllowControl;
        /// <summary>
        /// When true, every panel input handler and every public Send method returns without
        /// sending.
        /// </summary>
        private bool mWatchingOnly;

        private bool showMouseCursor;
        /// <summary>
        /// Panel-space rectangle that frames are drawn into. It stays null until a panel, a
        /// non-empty video size and a non-zero panel size are all known, and DrawFrame skips frames
        /// while it is null.
        /// </summary>
        private Rectangle? drawRegion;
        /// <summary>
        /// Video pixels per panel pixel on each axis. CreateDrawRegion2 sets them in every mode
        /// except Origin, where mapping uses the scroll offset instead.
        /// </summary>
        private float xZoom;
        private float yZoom;
        private VideoDrawMode videoDrawMode;        

        private bool keyboardHookUsed;
        /// <summary>
        /// Number of owner desktops parsed from the connect response's Tag. It keeps its previous
        /// value (0 before any connect) when Tag is empty or not an integer.
        /// </summary>
        private int ownerDesktopCount;
        /// <summary>
        /// Recorded in Origin mode on each size change: true when the video is taller than the
        /// panel.
        /// </summary>
        private bool videoHigherThanPanel;
        private IContainer components = null;

        public event CbGeneric<string> OwnerAllowControlChanged
        {
            add { this.ownerAllowControlChanged += value; }
            remove { this.ownerAllowControlChanged -= value; }
        }   

        #region 属性设置
        [Category("SOLTADEX")]
        [Description("Owner是否允许操作桌面。注意其与WatchingOnly的区别：只有OwnerAllowControl为true的前提下，WatchingOnly的属性设置才有效果。")]        
        public bool OwnerAllowControl
        {
            get { return this.ownerAllowControl; }            
        }

        [Category("SOLTADEX")]
        [Description("是否仅仅允许查看远程桌面，但是不能进行操作。注意：该属性用于guest端控制，前提是Owner端的AllowControl必须为true，才有效；否则，即使WatchingOnly为false，仍然不能操作桌面。")]
        public bool WatchingOnly
        {
            get { return mWatchingOnly; }
            set { mWatchingOnly = value; }
        }

        [Category("SOLTADEX")]
        [Description("是否在远程桌面上显示Owner的鼠标光标。")]
        public bool ShowMouseCursor
        {
            get
            {
                return this.showMouseCursor;
            }
            set
            {
                this.showMouseCursor = value;             
            }
        }

        public Point MouseCursorLocation
        {
            get { return this.cursorLoaction; }
        }

        [Category("SOLTADEX")]
        [Description("视频图像绘制模式。")]
        public VideoDrawMode VideoDrawMode
        {
            get{ return this.videoDrawMode; }
            set 
            {
                this.videoDrawMode = value;
                // Changing the mode recomputes the region at once, so drawing and mouse mapping
                // switch over without waiting for a resize.
                this.drawRegion = this.CreateDrawRegion(this.videoDrawMode);
            }
        }

        /// <summary>
        /// Computes the region and, when one exists, pushes it to the GPU renderer in the panel's
        /// translated coordinates. A null result leaves the renderer's previous region untouched.
        /// </summary>
        private Rectangle? CreateDrawRegion(VideoDrawMode m)
        {
            Rectangle? rect = this.CreateDrawRegion2(m);
            if (rect.HasValue)
                ChangeRenderRegion(this.viewerPanel.Translate4GpuRender(rect.Value));
            return rect;
        }

        private Rectangle? CreateDrawRegion2(VideoDrawMode m)
        {
            // Returning null here also keeps the ratio divisions below from dividing by a zero
            // panel or video dimension.
            if (this.viewerPanel == null || this.VideoSize == Size.Empty || this.viewerPanel.Size.Width == 0 || this.viewerPanel.Size.Height == 0)
                return null;

            //Fill:上下或者左右通过图像映射会补齐，均匀填充整个区域；之后视频尺寸大小有可能发生变化。
            if (m == VideoDrawMode.Fill || m == VideoDrawMode.ScaleToFill)
            {
                // Example: a 1920x1080 video in an 800x600 panel gives xZoom 2.4 and yZoom 1.8, so
                // the image is stretched unevenly.
                this.xZoom = this.VideoSize.Width * 1f / this.viewerPanel.Size.Width;
                this.yZoom = this.VideoSize.Height * 1f / this.viewerPanel.Size.Height;

                //Image is distroted.
                return new Rectangle(new Point(0, 0), this.viewerPanel.Size);
            }
            if (m == VideoDrawMode.Origin)
            {
                // Draws at native size, offset by the scroll position. The zoom factors are left
                // untouched because Origin mapping does not use them.
                return new Rectangle(this.viewerPanel.AutoScrollPosition, this.VideoSize);
            }

            // The remaining modes keep the aspect ratio: the smaller of the two panel/video ratios
            // fixes the scale, and the other axis is centred with bars.
            Size videoSize = this.VideoSize;
            float ratio1 = (float)this.viewerPanel.Size.Width / (float)videoSize.Width;
            float ratio2 = (float)this.viewerPanel.Size.Height / (float)videoSize.Height;
            // Exact float equality: the region fills the whole panel only when both ratios match.
            // For example, a 1920x1080 video in a 960x540 panel gives zoom 2.
            if (ratio1 == ratio2)
            {
                this.xZoom = 1.0f / ratio1;
                this.yZoom = this.xZoom;
                return new Rectangle(new Point(0, 0), this.viewerPanel.Size);
            }
            else if (ratio1 < ratio2)
            {
                // Width limits the scale. Example: a 1920x1080 video in an 800x600 panel gives
                // ratio1 about 0.4167 and ratio2 about 0.5556, so zoom is 2.4, n is 450 and the
                // region is (0, 75, 800, 450), leaving 75-pixel bars above and below.
                this.xZoom = 1.0f / ratio1;
                this.yZoom = this.xZoom;
                int n = (int)(ratio1 * videoSize.Height);
                return new Rectangle(0, (this.viewerPanel.Size.Height - n) / 2, this.viewerPanel.Size.Width, n);
            }
            else
            {
                // Height limits the scale: the region spans the full panel height and is centred
                // horizontally with width n.
                this.yZoom = 1.0f/ ratio2;
                this.xZoom = this.yZoom;
                int n = (int)(ratio2 * videoSize.Width);
                return new Rectangle((this.viewerPanel.Size.Width - n) / 2, 0, n, this.viewerPanel.Size.Height);
            }            
        }

        public bool KeyboardHookUsed
        {
            get 
            {
                return this.keyboardHookUsed;
            }
            set
            {
                this.keyboardHookUsed = value;
            }
        }

        public int OwnerDesktopCount
        {
            get { return this.ownerDesktopCount; }
        }

        #endregion

        #region IDesktopViewer 成员

        private IDesktopPanel viewerPanel; //even the connection lost, we still keep the VideoViewer      

        public void SetViewer(IDesktopPanelBox newPanel)
        {
            // Delegates to the IDesktopPanel overload with the box's inner panel.
            this.SetViewer(newPanel.GetInnerPanel());
        }
        public void SetViewer(IDesktopPanel newPanel)
        {
            // Setting the same panel again returns early, so its handlers are never subscribed
            // twice.
            if (this.viewerPanel == newPanel)
                return;
           
            IDesktopPanel oldPanel = this.viewerPanel;
            this.viewerPanel = newPanel;

            //cancel
            if (oldPanel != null)
            {
                // The old panel's image is cleared and all nine handlers are detached before the
                // new panel is hooked, so the old panel's input no longer reaches the owner.
                oldPanel.ClearImage();
                oldPanel.Scroll -= this._viewer_Scroll;
                oldPanel.MouseWheel -= this._viewer_MouseWheel;
                oldPanel.MouseDown -= this._viewer_MouseDown;
                oldPanel.MouseUp -= this._viewer_MouseUp;
                oldPanel.PreviewKeyDown -= this._viewer_PreviewKeyDown;
                oldPanel.KeyDown -= this._viewer_KeyDown;
                oldPanel.KeyUp -= this._viewer_KeyUp;
                oldPanel.MouseMove -= this._viewer_MouseMove;
                oldPanel.SizeChanged -= this._viewer_SizeChanged;
            }

            //hook
            if (this.viewerPanel != null)
            {
                this.viewerPanel.Scroll += this._viewer_Scroll;
                this.viewerPanel.MouseWheel += this._viewer_MouseWheel;
                this.viewerPanel.MouseDown += this._viewer_MouseDown;
                this.viewerPanel.MouseUp += this._viewer_MouseUp;
                this.viewerPanel.PreviewKeyDown += this._viewer_PreviewKeyDown;
                this.viewerPanel.KeyDown += this._viewer_KeyDown;
                this.viewerPanel.KeyUp += this._viewer_KeyUp;
                this.viewerPanel.MouseMove += this._viewer_MouseMove;
                this.viewerPanel.SizeChanged += this._viewer_SizeChanged;

                // Sets up scrolling for the current mode, then computes the region for the new
                // panel's size.
                this.InitViewerPanel();
                this.drawRegion = this.CreateDrawRegion(this.videoDrawMode);
            }

            // While connected, the decoder is pointed at the new panel's window handle, or at
            // IntPtr.Zero when the panel was removed.
            if (this.Connected)
                ChangeDxva2HWND(this.viewerPanel == null ? IntPtr.Zero : this.viewerPanel.GetWindowHandle());
        }

        /// <summary>
        /// Subscribed to PreviewKeyDown but does nothing; key input is forwarded from KeyDown and
        /// KeyUp.
        /// </summary>
        private void _viewer_PreviewKeyDown(int key, bool isInputKey)
        {
        }

        /// <summary>
        /// Turns auto-scroll on only in Origin mode. In Origin mode with a known video size, it
        /// also sets the scrollable area to the video size, scrolls to the top-left and records
        /// whether the video is taller than the panel.
        /// </summary>
        private void InitViewerPanel()
        {
            if (this.viewerPanel != null)
                this.SetOriginalView();

            if (this.videoDrawMode != VideoDrawMode.Origin)
                return;

            if (this.viewerPanel != null && this.VideoSize != Size.Empty)
            {
                this.ShowRemoteDesktop();
                this._viewer_SizeChanged();
            }
        }

        private void SetOriginalView()
        {
            // The property is set through ActionOnUI, the panel's own UI dispatch.
            this.viewerPanel.ActionOnUI(new CbGeneric(() =>
                {
                    this.viewerPanel.AutoScroll = this.videoDrawMode == VideoDrawMode.Origin;
                }));            
        }

        private void ShowRemoteDesktop()
        {
            this.viewerPanel.ActionOnUI(new CbGeneric(() =>             
            {
                this.viewerPanel.AutoScrollMinSize = new Size(this.VideoSize.Width, this.VideoSize.Height);
                this.viewerPanel.AutoScrollPosition = new Point(0, 0);
            }));
        }

        #endregion

        /// <summary>
        /// In Origin mode only the height comparison is refreshed. Other modes recompute the
        /// region, update the panel's image rectangle and send the translated region to the GPU
        /// renderer.
        /// </summary>
        private void _viewer_SizeChanged()
        {
            if (this.videoDrawMode == VideoDrawMode.Origin)
            {
                this.videoHigherThanPanel = this.VideoSize.Height > this.viewerPanel.Size.Height;
                return;
            }

            this.drawRegion = this.CreateDrawRegion(this.videoDrawMode);
            if (!this.drawRegion.HasValue)
                return;

            this.viewerPanel.SetImageRect(this.drawRegion.Value);
            this.ChangeRenderRegion(this.viewerPanel.Translate4GpuRender(this.drawRegion.Value));
        }     

        #region ViewerPanel Keyboard and Mouse events  
        /// <summary>
        /// when 'keyDown' true, send keyboard down message, otherwise send key up message.
        /// </summary>
        private void SendKey(int key, bool keyDown)
        {
            // Used as the callback for the input simulator's key events, so it forwards Alt as
            // well as other keys. It applies the same connected and watching-only checks as the
            // panel handlers.
            if (!this.Connected || this.mWatchingOnly)
                return;

            // The key code and pressed state are serialized into a KeyboardCommandContract and
            // sent as a SendKeyboard command to the destination owner.
            byte[] msg = PropertySerialization.Serializer.GetInstance().Serialize<KeyboardCommandContract>(new KeyboardCommandContract(keyDown, key));
            commandSender.SendCommand(this.destOwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.SendKeyboard, msg);
        }

        private void _viewer_KeyDown(int keyValue)
        {
            if (this.Connected == false || this.mWatchingOnly)
                return;

            // Without the keyboard hook, Alt key-downs from the panel are not forwarded; with the
            // hook, Alt passes through.
            if (!this.keyboardHookUsed && keyValue == AltKeyValue)
                return;

            byte[] msg = PropertySerialization.Serializer.GetInstance().Serialize<KeyboardCommandContract>(new KeyboardCommandContract(true, keyValue));
            commandSender.SendCommand(this.destOwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.SendKeyboard, msg);
        }
        
        private void _viewer_KeyUp(int keyValue)
        {
            if (this.Connected == false || this.mWatchingOnly)
                return;

            byte[] msg = PropertySerialization.Serializer.GetInstance().Serialize<KeyboardCommandContract>(new KeyboardCommandContract(false, keyValue));
            commandSender.SendCommand(this.destOwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.SendKeyboard, msg);
        }

        /// <summary>
        /// Maps a panel point to a video-pixel point. Origin mode subtracts the scroll position.
        /// Other modes subtract the region's top-left and scale by the zoom factors, so (400, 300)
        /// in region (0, 75, 800, 450) with zoom 2.4 gives (960, 540). With no region the result is
        /// (0, 0).
        /// </summary>
        private Point DrawPoint2ImgPoint(Point p)
        {
            if (this.videoDrawMode == VideoDrawMode.Origin)
                return new Point(p.X - this.viewerPanel.AutoScrollPosition.X, p.Y - this.viewerPanel.AutoScrollPosition.Y);

            if (this.drawRegion.HasValue == false)
                return new Point(0, 0);
            return new Point((int)((p.X - this.drawRegion.Value.X) * xZoom), (int)((p.Y - this.drawRegion.Value.Y) * yZoom));
        }

        private void _viewer_MouseDown(bool leftButton, Point location)
        {
            if (!Connected || this.mWatchingOnly)
                return;
            Point ptLocation = this.DrawPoint2ImgPoint(location);
            // Points that map outside 0..VideoSize on either axis, such as clicks on the centring
            // bars, are dropped; the upper bound is inclusive.
            if (ptLocation.X < 0 || ptLocation.Y < 0 || ptLocation.X > this.VideoSize.Width || ptLocation.Y > this.VideoSize.Height)
                return;

            byte[] msg = PropertySerialization.Serializer.GetInstance().Serialize<MousePressCommandContract>(new MousePressCommandContract(true, leftButton, ptLocation));
            // Press and release share the SendMouseDown command; the contract's first flag tells
            // them apart.
            commandSender.SendCommand(this.destOwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.SendMouseDown, msg);        
        }
        
        private void _viewer_MouseUp(bool leftButton, Point location)
        {
            if (!Connected || this.mWatchingOnly)
                return;
            Point ptLocation = this.DrawPoint2ImgPoint(location);
            if (ptLocation.X > this.VideoSize.Width || ptLocation.Y > this.VideoSize.Height)
                return;

            byte[] msg = PropertySerialization.Serializer.GetInstance().Serialize<MousePressCommandContract>(new MousePressCommandContract(false, leftButton, ptLocation));
            commandSender.SendCommand(this.destOwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.SendMouseDown, msg);   
        }

        private Point mouseLastLocation;//发送mouse往往连续数个相同点，去除其中无用的点
        private void _viewer_MouseMove(Point location)
        {
            if (!Connected || this.mWatchingOnly)
                return;

            // The sum of the absolute X and Y differences from the last sent point must exceed 4
            // panel pixels. From (10, 10), a move to (12, 12) gives 4 and is skipped, while (13,
            // 12) gives 5 and is sent.
            bool isChanged = Math.Abs(location.X - this.mouseLastLocation.X) + Math.Abs(location.Y - this.mouseLastLocation.Y) > 4;
            if (!isChanged)
                return;

            Point ptLocation = this.DrawPoint2ImgPoint(location);
            if (ptLocation.X < 0 || ptLocation.Y < 0 || ptLocation.X > this.VideoSize.Width || ptLocation.Y > this.VideoSize.Height)
                return;

            byte[] msg = PropertySerialization.Serializer.GetInstance().Serialize<MouseMoveContract>(new MouseMoveContract(ptLocation));
            commandSender.SendCommand(this.destOwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.SendMouseMove, msg);
            // Updated only after a send, so small moves add up until their total distance passes
            // the threshold. The stored point is in panel coordinates.
            this.mouseLastLocation = location;
        }

        #region Mouse Wheel
        private void _viewer_MouseWheel(int wheelDelta)
        {
            if (!Connected || this.mWatchingOnly)
                return;

            // The wheel delta is forwarded unchanged, whatever the pointer position.
            byte[] msg = PropertySerialization.Serializer.GetInstance().Serialize<MouseWheelContract>(new MouseWheelContract(wheelDelta));
            commandSender.SendCommand(this.destOwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.SendMouseWheel, msg);
        }
        
        private void _viewer_Scroll()
        {
            // Recomputing on scroll keeps the Origin-mode region's offset equal to the new scroll
            // position.
            this.drawRegion = this.CreateDrawRegion(this.VideoDrawMode);
        }
        #endregion
        #endregion

        #region Multimedia methods
        /// <summary>
        /// Stores the owner's allow-control flag, passes machine type, output and video size to the
        /// base overload, and reads the desktop count from Tag. The global key handler is
        /// registered only when the owner allows control, the viewer is not watching-only and the
        /// keyboard hook is enabled.
        /// </summary>
        protected override void OnConnectSucceed(ConnectResponseContract contract)
        {
            this.ownerAllowControl = contract.AllowControl;
            this.OnConnectSucceed(contract.MachineType, contract.Output, contract.VideoSize);

            int n = 1;
            // TryParse writes 0 to n on failure, but the assignment is then skipped, so
            // ownerDesktopCount keeps its value.
            if (!String.IsNullOrEmpty(contract.Tag) && int.TryParse(contract.Tag, out n))
                this.ownerDesktopCount = n;

            if (!this.ownerAllowControl || this.mWatchingOnly || !this.keyboardHookUsed)
                return;

            this.eventedFinished = true;
            // SendKey becomes the handler for simulator key changes, and all inputs are released
            // through the panel's UI dispatch. With no panel, the release step is skipped.
            X11InputSimulator.AddKeyChanged(new Action<int, bool>(this.SendKey));
            if (this.viewerPanel != null)
                this.viewerPanel.ActionOnUI(new CbGeneric(() => X11InputSimulator.ReleaseAllInputs()));
        }

        protected override void OnDisconnect()
        {
            base.OnDisconnect();

            if (this.viewerPanel != null)
                this.viewerPanel.ClearImage();

            // Unregistering and resetting run only if OnConnectSucceed registered the handler. The
            // flag is cleared first, so a second disconnect only repeats the base call and the
            // image clear.
            if (!this.eventedFinished)
                return;

            this.eventedFinished = false;
            X11InputSimulator.RemoveKeyChanged(new Action<int, bool>(this.SendKey));
            if (this.viewerPanel != null)
                this.viewerPanel.ActionOnUI(new CbGeneric(() => X11InputSimulator.ResetInputState()));
        }        

        /// <summary>
        /// Only allow-control notifications are handled; every other notify type is ignored.
        /// </summary>
        protected override void OnNotifyReceived(string ownerID, MultimediaDeviceType deviceType, int notifyType, byte[] content)
        {
            if (notifyType != (int)RemoteNotifyType.AllowControl)
                return;

            // BitConverter.ToBoolean reads the first byte, with nonzero meaning true; a null or
            // empty content array throws.
            bool isAllowControl = System.BitConverter.ToBoolean(content, 0);
            this.ownerAllowControl = isAllowControl;
            if (this.ownerAllowControlChanged != null)
                this.ownerAllowControlChanged.Invoke(this.destOwnerID);
        }

        /// <summary>
        /// After the base prepares for the new video size, scrolling and the draw region are
        /// rebuilt because both depend on VideoSize.
        /// </summary>
        protected override void Prepair(Size vSize)
        {          
            base.Prepair(vSize);            
            this.InitViewerPanel();
            this.drawRegion = this.CreateDrawRegion(this.videoDrawMode);            
        }

        /// <summary>
        /// Returns the panel's handle for the renderer and overwrites rect when a region exists;
        /// otherwise rect keeps the caller's value. With no panel the result is IntPtr.Zero.
        /// </summary>
        protected override IntPtr GetWindowHandle(ref Rectangle rect)
        {
            if (this.viewerPanel == null)
                return IntPtr.Zero;
            this.drawRegion = this.CreateDrawRegion(this.videoDrawMode);
            if (this.drawRegion.HasValue)
                rect = this.drawRegion.Value;
            return this.viewerPanel.GetWindowHandle();
        }

        protected override void PrepairRendering(bool useGpuRendering)
        {
            // The loop runs at most once and acts as a null guard.
            while (this.viewerPanel != null)
            {
                this.viewerPanel.PrepairRendering(useGpuRendering);
                break;
            }
        }

        protected override void DrawFrame(byte[] decoded)
        {            
            // Frames are skipped while there is no panel or region. The owner's cursor location is
            // passed only when cursor display is on and the viewer is watching-only, and real-time
            // video parameters only when DisplayVideoParameters is set.
            while (this.viewerPanel != null && this.drawRegion.HasValue)
            {
                this.viewerPanel.DrawImage(decoded, this.VideoSize, this.drawRegion.Value
                    , this.DisplayVideoParameters ? this.GetRTVideoParameters() : null
                    , (this.showMouseCursor && this.mWatchingOnly) ? this.MouseCursorLocation as Point? : null);
                break;
            }
        }   

        #endregion

        #region Remote control methods
        /// <summary>
        /// Owner-side settings are sent only while connected, with BitConverter payloads: one byte
        /// for the bool here and four bytes for the ints in the next two methods, in the machine's
        /// byte order.
        /// </summary>
        public void ChangeOwnerOutput(bool output)
        {
            if (!this.Connected)
                return;

            commandSender.SendCommand(this.OwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.ChangeOutput, System.BitConverter.GetBytes(output));
        }

        public void ChangeOwnerDesktopEncodeQuality(int quality)
        {
            if (!this.Connected)
                return;

            commandSender.SendCommand(this.OwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.ChangeEncodeQuality, System.BitConverter.GetBytes(quality));
        }

        public void ChangeOwnerDesktopIndex(int desktopIndex)
        {
            if (!this.Connected)
                return;

            commandSender.SendCommand(this.OwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.ChangeDesktopIndex, System.BitConverter.GetBytes(desktopIndex));
        }

        /// <summary>
        /// Unlike the panel handlers, the public Send methods skip the Connected check. They take
        /// coordinates already in video pixels, without DrawPoint2ImgPoint.
        /// </summary>
        public void SendMouseOperation(Point location, bool leftButton, bool down)
        {
            if (this.mWatchingOnly)
                return;
            if (location.X > this.VideoSize.Width || location.Y > this.VideoSize.Height)
                return;

            byte[] msg = PropertySerialization.Serializer.GetInstance().Serialize<MousePressCommandContract>(new MousePressCommandContract(down, leftButton, location));
            commandSender.SendCommand(this.destOwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.SendMouseDown, msg);
        }

        public void SendKeyOperation(int keyValue, bool down)
        {
            if (this.mWatchingOnly)
                return;

            byte[] msg = PropertySerialization.Serializer.GetInstance().Serialize<KeyboardCommandContract>(new KeyboardCommandContract(down, keyValue));
            commandSender.SendCommand(this.destOwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.SendKeyboard, msg);
        }

        public void SendMouseMove(Point location)
        {
            if (this.mWatchingOnly)
                return;

            // Shares mouseLastLocation with the panel handler, so the distance test compares
            // against whichever point either path stored last.
            bool isChanged = Math.Abs(location.X - this.mouseLastLocation.X) + Math.Abs(location.Y - this.mouseLastLocation.Y) > 4;
            if (!isChanged)
                return;

            if (location.X <= this.VideoSize.Width && location.Y <= this.VideoSize.Height)
            {
                byte[] msg = PropertySerialization.Serializer.GetInstance().Serialize<MouseMoveContract>(new MouseMoveContract(location));
                commandSender.SendCommand(this.destOwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.SendMouseMove, msg);
            }
            // Stored even when the point lies outside the video bounds and nothing was sent.
            this.mouseLastLocation = location;
        }

        public void SendMouseWheelOperation(int wheelDelta)
        {
            if (this.mWatchingOnly)
                return;

            byte[] msg = PropertySerialization.Serializer.GetInstance().Serialize<MouseWheelContract>(new MouseWheelContract(wheelDelta));
            commandSender.SendCommand(this.destOwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.SendMouseWheel, msg);
        }

        /// <summary>
        /// Navigation commands carry no payload and are sent only while connected.
        /// </summary>
        public void CtrlGoToMainDesktop()
        {
            if (!this.Connected)
                return;

            commandSender.SendCommand(this.OwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.GoToMainDesktop, null);
        }

        public void CtrlGoBack()
        {
            if (!this.Connected)
                return;

            commandSender.SendCommand(this.OwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.GoBack, null);
        }

        public void CtrlGoToRunningAppList()
        {
            if (!this.Connected)
                return;

            commandSender.SendCommand(this.OwnerID, this.MultimediaDeviceType, (int)RemoteCommandType.GoToRunningAppList, null);
        }
        #endregion

        /// <summary>
        /// Disposes the components container when disposing and it exists, then always defers to
        /// the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }
    }
}
