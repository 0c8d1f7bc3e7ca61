/*
 * Hosts a whiteboard control made of two presenters in one grid: a toolbar control that holds the
 * drawing canvas, and a courseware panel in a second row 31 units high that starts collapsed.
 * Connection work goes to a DynamicWhiteBoardConnector created in OnInitialized, and its events
 * are re-raised under this control's own names. Drawing, page and view operations are forwarded to
 * PageCanvas.Canvas(), and courseware operations to coursewarePanel. Most editing calls silently
 * do nothing while the connector is not connected. ParentWindow must be set before BeginConnect,
 * and a multimedia manager must be in place before SetWork4CoursewarePanel. Whiteboard state
 * changes are marshalled onto the UI thread through UiSafeInvoker.
 */
using CPF;
using CPF.Drawing;
using CPF.Controls;
using SOLTADEX.Passive;
using SOLTADEX.Passive.WhiteBoard;
using SOLTADEX.Paint;
using System;
using System.ComponentModel;
using ESBasic;
using System.Collections.Generic;
using SOLTADEX.Contracts;
using App.Toolbar;
using Courseware;
using Resources;
using Localization;


namespace SOLTADEX.Cpf
{
    /// <summary>
    /// 活动的白板控件。
    /// </summary>
    [CPF.Design.DesignerLoadStyleAttribute("res://SOLTADEX.Cpf/Resources/Stylesheet1.css")]
    public class WhiteBoardConnector : Control, IWhiteBoardConnector, IMultimediaConnector, IDisposable, IWhiteBoardPanel
    {
        #region Presenter Name
        /// <summary>
        /// Resolved by name in InitPresenter. Most properties and methods here reach the drawing
        /// surface through PageCanvas.Canvas(), so they need this field to be set first.
        /// </summary>
        internal ToolbarControl PageCanvas;
        /// <summary>
        /// Resolved by name in InitPresenter. Its Visibility decides whether the canvas covers one
        /// grid row or both rows.
        /// </summary>
        private CoursewarePanel coursewarePanel;
        #endregion

        /// <summary>
        /// Created in OnInitialized, so any member that reads it before then throws a
        /// NullReferenceException. Its Connected flag gates most of the editing methods below.
        /// </summary>
        private DynamicWhiteBoardConnector connector;

        internal string RoomID;

        #region init
        /// <summary>
        /// ParentWindow
        /// </summary>
        public CPF.Controls.Window ParentWindow
        {
            // Read back from the toolbar control. BeginConnect uses this to check that a window
            // has been set.
            get => PageCanvas.GetParentWindow();
            set
            {
                // Both presenters get the same window, so the canvas and the courseware panel work
                // against one host.
                PageCanvas.SetParentWindow(value);
                coursewarePanel.SetParentWindow(value);
                #region delay loading.
                // Setting null still clears the window on both presenters, but no stylesheet is
                // loaded.
                if (value != null)
                {
                    // Loads a stylesheet read from an embedded string resource into the window
                    // each time a non-null window is set.
                    value.LoadStyleFile(ResourceCipher.ReadEmbeddedString(902), false);
                }
                #endregion
            }
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        protected override void InitializeComponent()
        {
            #region UI
            this.Size = SizeField.Fill;
            this.Background = Color.White;

            Children.Add(new Grid()
            {
                Size = SizeField.Fill,
                MarginRight = 0,
                MarginTop = 0,
                Children = {
                        new ToolbarControl(){ Name= "PresenterName_Paint",PresenterFor = this, Background = Color.Transparent, Size = SizeField.Fill,
                            Attacheds={ { Grid.RowIndex, 0 }, {Grid.RowSpan,2 } }
                        },
                        new CoursewarePanel(){ Name= "PresenterName_WhiteboardThumb",PresenterFor = this, Visibility = CPF.Visibility.Collapsed,Size = SizeField.Fill,
                                Attacheds={ { Grid.RowIndex, 1 }}
                        },
                },
                RowDefinitions ={
                    new RowDefinition(),//行高 100%
                    new RowDefinition(){ Height=31} //行高 31
                    }
                });

            InitPresenter();
            #endregion
        }

        /// <summary>
        /// Runs at the end of InitializeComponent, so both presenter fields are filled before
        /// OnInitialized uses them.
        /// </summary>
        private void InitPresenter()
        {
            // In the designer the fields stay null and no visibility handler is attached.
            if (DesignMode) return;

            // The names must match those given to the presenters in InitializeComponent. A
            // mismatch leaves the field null, and later member access throws.
            coursewarePanel = FindPresenterByName<CoursewarePanel>("PresenterName_WhiteboardThumb");
            PageCanvas = FindPresenterByName<ToolbarControl>("PresenterName_Paint");

            // Ties the canvas row span to the panel's visibility. Visible gives the canvas span 1,
            // so the panel's 31-unit row shows below it. Collapsed or Hidden gives span 2, so the
            // canvas fills the whole grid again.
            coursewarePanel.PropertyChanged += (e, s) =>
            {
                if (s.PropertyName == "Visibility")
                {
                    // The cast assumes NewValue holds a CPF.Visibility whenever the property name
                    // is "Visibility".
                    if ((CPF.Visibility)s.NewValue == CPF.Visibility.Visible)
                    {
                        Grid.RowSpan(PageCanvas, 1);
                    }
                    else
                    {
                        // 显示全部
                        Grid.RowSpan(PageCanvas, 2);
                    }
                }
            };

        }
        #endregion

        #region 自定义事件
        /// <summary>
        /// 当连接目标多媒体设备的尝试（由BeginConnect发起）结束时，触发此事件。事件参数说明了连接的结果。
        /// </summary>
        [Description("当连接目标多媒体设备的尝试（由BeginConnect发起）结束时，触发此事件。事件参数说明了连接的结果。")]
        [Category("SOLTADEX")]
        public event CbGeneric<string, ConnectResult> ConnectEnded;

        /// <summary>
        /// 当与目标多媒体设备的连接断开时，触发该事件。
        /// </summary>
        [Description("当与目标多媒体设备的连接断开时，触发该事件。")]
        [Category("SOLTADEX")]
        public event CbGeneric<string, ConnectorDisconnectedType> Disconnected;

        /// <summary>
        /// 在AutoReconnect为true的情况下，当开始自动重连目标多媒体设备时，触发该事件。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("在AutoReconnect为true的情况下，当开始自动重连目标多媒体设备时，触发该事件。")]
        public event CbGeneric<string> AutoReconnectStart;

        /// <summary>
        /// 在AutoReconnect为true的情况下，当自动重连目标多媒体设备成功时，触发该事件。
        /// </summary>
        [Description("在AutoReconnect为true的情况下，当自动重连目标多媒体设备成功时，触发该事件。")]
        [Category("SOLTADEX")]
        public event CbGeneric<string> AutoReconnectSucceed;

        /// <summary>
        /// 在AutoReconnect为true的情况下，当自动重连目标多媒体设备失败时，触发该事件。事件参数说明了连接失败的原因。
        /// </summary>
        [Description("在AutoReconnect为true的情况下，当自动重连目标多媒体设备失败时，触发该事件。事件参数说明了连接失败的原因。")]
        [Category("SOLTADEX")]
        public event CbGeneric<string, ConnectResult> AutoReconnectFailed;

        /// <summary>
        /// Backing delegate for DrawFirst. It is invoked from OnDrawFirst, which OnInitialized
        /// hooks to the canvas's own DrawFirst event. Handlers added before or after initialization
        /// are therefore called alike.
        /// </summary>
        private CbGeneric<ISysRender> drawFirst = null; //只绘制第一层内容。
        /// <summary>
        /// 绘制最底层内容事件，回调函数中应进行背景图、背景色的绘制操作。
        /// </summary>
        /// <remarks>
        /// 此事件独立于OnPaint()方法之外，可以理解为：把白板呈现出来之后，再由使用者进行自定义的绘图。在回调函数中，绘图结果会直接呈现到白板上。注意：仅仅进行绘制，开发者不允许修改Page的属性。
        /// </remarks>
        public event CbGeneric<ISysRender> DrawFirst
        {
            add
            {
                // Combining with a null delegate yields the added handler itself.
                drawFirst = (CbGeneric<ISysRender>)Delegate.Combine(drawFirst, value);
            }
            remove
            {
                // Removing the last handler leaves null, and OnDrawFirst's null-conditional call
                // covers that case.
                drawFirst = (CbGeneric<ISysRender>)Delegate.Remove(drawFirst, value);
            }
        }
        #endregion

        #region 生命周期
        /// <summary>
        /// OnInitialized
        /// </summary>
        protected override void OnInitialized()
        {
            // The base initialization runs before the connector is built and the presenters are
            // wired.
            base.OnInitialized();

            // The connector is given this control, which also implements IWhiteBoardPanel.
            connector = new DynamicWhiteBoardConnector(this);
            // Each connector event is routed to a private handler that re-raises the public event
            // with the same arguments. Subscribers attach only to this control and never to the
            // inner connector.
            connector.ConnectEnded += new CbGeneric<string, ConnectResult>(OnConnectEnded);
            connector.AutoReconnectFailed += new CbGeneric<string, ConnectResult>(OnAutoReconnectFailed);
            connector.AutoReconnectStart += new CbGeneric<string>(OnAutoReconnectStart);
            connector.AutoReconnectSucceed += new CbGeneric<string>(OnAutoReconnectSucceed);
            connector.Disconnected += new CbGeneric<string, ConnectorDisconnectedType>(OnDisconnected);

            // The root must be a Window at initialization; any other root makes this cast throw
            // InvalidCastException.
            var win = (Window)this.Root;
            win.Closing += (e, s) =>
            {
                // The connector is disposed when the hosting window starts closing.
                connector.Dispose();
            };

            //控制课件功能
            coursewarePanel.SetCoursewareProcessCallback(new CbGeneric<string, CoursewareProcessState>(OnCoursewareProcessed));

            // The canvas starts disabled. Only UiSafe_ChangeWhiteBoardState sets it enabled again.
            PageCanvas.IsEnabled = false;
            // The canvas's bottom-layer paint callback is forwarded to this control's DrawFirst
            // subscribers.
            PageCanvas.Canvas().DrawFirst += new CbGeneric<ISysRender>(OnDrawFirst);
        }

        private void OnDisconnected(string e, ConnectorDisconnectedType s)
        {
            Disconnected?.Invoke(e, s);
        }

        private void OnAutoReconnectSucceed(string e)
        {
            AutoReconnectSucceed?.Invoke(e);
        }

        private void OnAutoReconnectStart(string e)
        {
            AutoReconnectStart?.Invoke(e);
        }

        private void OnAutoReconnectFailed(string e, ConnectResult s)
        {
            AutoReconnectFailed?.Invoke(e, s);
        }

        private void OnConnectEnded(string e, ConnectResult s)
        {
            ConnectEnded?.Invoke(e, s);
        }

        private void OnDrawFirst(ISysRender e)
        {
            // Uses the delegate held at call time, and does nothing when there are no subscribers.
            drawFirst?.Invoke(e);
        }

        private void OnCoursewareProcessed(string e, CoursewareProcessState s)
        {
            // The board is re-enabled only when courseware processing ended (the presenter goes
            // back to Idel after loading a courseware or closing it) and the connector is still
            // connected; any other state leaves it greyed out. A null page means the current page
            // is kept and only its boundary is refreshed.
            this.ChangeWhiteBoardState(null, s == CoursewareProcessState.Idel && this.connector.Connected);
        }
        #endregion

        #region 属性
        #region IWhiteBoardConnector
        /// <summary>
        /// 设备主人的UserID
        /// </summary>
        [Category("SOLTADEX")]
        [Description("设备主人的UserID")]
        public string OwnerID => this.connector.OwnerID;

        /// <summary>
        /// 目标多媒体设备的类型。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("目标多媒体设备的类型。")]
        public MultimediaDeviceType MultimediaDeviceType => MultimediaDeviceType.WhiteBoard;

        /// <summary>
        /// 与目标设备是否已连接？
        /// </summary>
        [Category("SOLTADEX")]
        [Description("与目标设备是否已连接？")]
        public bool Connected => this.connector.Connected;

        /// <summary>
        /// 是否实时统计接收到的来自Owner端的帧数据。
        /// </summary>
        [Description("是否实时统计接收到的来自Owner端的帧数据。")]
        [Category("SOLTADEX")]
        public bool RecordRTParameters { get => false; set { } }

        /// <summary>
        /// 设置多媒体管理器。如果该属性不被设置，则默认使用SingleTonMultimediaManager作为默认的管理器。
        /// </summary>
        /// <param name="mgr"></param>
        public void SetMultimediaManager(IMultimediaManager mgr)
        {
            // Stored so that Initialize4CoursewarePanel and SetWork4CoursewarePanel read the same
            // manager the connector uses.
            this.multimediaManager = mgr;
            this.connector.SetMultimediaManager(mgr);
        }

        /// <summary>
        /// Null until SetMultimediaManager or Initialize4CoursewarePanel assigns it.
        /// SetWork4CoursewarePanel reads it without a fallback, so one of those must run first.
        /// </summary>
        private IMultimediaManager multimediaManager;

        /// <summary>
        /// 开始连接目标用户。
        /// 操作过程中，与连接目标的连接连接断开时，会自动终止全部操作。
        /// 该方法应该在与目标用户绑定后（可能是设置了TargetUserID属性；也可能是调用了BindTargetUser方法），才可调用。
        /// </summary>
        /// <param name="destUserID">目标用户的ID。</param>
        /// <exception cref="Exception">如果未设置ParentWindow属性，则抛出该异常。</exception>
        public void BeginConnect(string destUserID)
        {
            // A null window throws before the connector is asked to connect, so no connect attempt
            // or ConnectEnded follows.
            if (this.ParentWindow != null)
            {
                this.connector.BeginConnect(destUserID);
            }
            else
            {
                throw new Exception("we must set ParentWindow.");
            }
        }

        /// <summary>
        /// 断开与目标用户的连接。该方法不会抛出异常。
        /// </summary>
        public void Disconnect()
        {
            this.connector.Disconnect();
        }

        /// <summary>
        /// 获取当前的信道质量.值越小则质量越好。取值范围为0~10（0为最高质量，10为最低质量）
        /// </summary>
        /// <returns></returns>
        public int GetChannelQuality()
        {
            // Always reports 10, the worst value in the documented 0–10 range, whatever the
            // connection state.
            return 10;
        }

        /// <summary>
        /// 工具栏是否可见。
        /// </summary>
        [Description("工具栏是否可见。")]
        [Category("SOLTADEX")]
        public bool ToolBarVisiable { get => this.PageCanvas.IsGridVisible(); set => this.PageCanvas.UpdateLayout(value); }

        /// <summary>
        /// 初始加载白板内容时的超时，单位：秒。
        /// </summary>
        [Description("初始加载白板内容时的超时，单位：秒。")]
        [Category("SOLTADEX")]
        public int Timeout4LoadContent { get => this.connector.Timeout4LoadContent; set => this.connector.Timeout4LoadContent = value; }

        /// <summary>
        /// 在因为自己掉线或Owner掉线而导致当前连接器断开时，是否开启自动重连的功能。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("在因为自己掉线或Owner掉线而导致当前连接器断开时，是否开启自动重连的功能。")]
        public bool AutoReconnect { get => this.connector.AutoReconnect; set => this.connector.AutoReconnect = value; }

        /// <summary>
        /// 仅仅允许查看白板，但是不能进行操作。
        /// </summary>
        [Description("仅仅允许查看白板，但是不能进行操作。")]
        [Category("SOLTADEX")]
        public bool WatchingOnly { get => PageCanvas.Canvas().ReadOnly; set => PageCanvas.Canvas().ReadOnly = value; }

        /// <summary>
        /// 是否为管理员身份。管理员的特殊权限：上传课件、打开课件、删除课件、翻页等。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("是否为管理员身份。管理员的特殊权限：上传课件、打开课件、删除课件、翻页等。")]
        public bool IsManager { get => coursewarePanel.GetIsManager(); set => coursewarePanel.SetIsManager(value); }

        /// <summary>
        /// 是否需要开启课件功能（前提当IsManager为true时该属性才有效。）？如果不开启课件功能，则Manager只有新建页/删除页 的功能。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("是否需要开启课件功能（前提当IsManager为true时该属性才有效。）？如果不开启课件功能，则Manager只有新建页/删除页 的功能。")]
        public bool CoursewareEnabled { get => coursewarePanel.AllowChangePageBackgroundByCourseware; set => coursewarePanel.AllowChangePageBackgroundByCourseware = value; }

        /// <summary>
        /// 白板页的背景图片（在不使用课件功能的前提下才有效）。
        /// </summary>
        [Description("白板页的背景图片（在不使用课件功能的前提下才有效）。")]
        [Category("SOLTADEX")]
        public Image BackImageOfPage { get => this.connector.BackImageOfPage?.Target as Image; set => connector.BackImageOfPage = value == null ? null : new SoltadexImage() { Target = value, Size = new System.Drawing.Size(value.Width, value.Height) }; }

        /// <summary>
        /// 白板页的尺寸。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("白板页的尺寸。")]
        public System.Drawing.Size PageSize { get => this.connector.PageSize; set => this.connector.PageSize = value; }

        /// <summary>
        /// 加载课件时，是否将白板页的尺寸自动设定为课件图的尺寸。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("加载课件时，是否将白板页的尺寸自动设定为课件图的尺寸。")]
        public bool AutoAdaptiveCoursewareImageSize { get => this.coursewarePanel.GetAutoAdaptiveImageSize(); set => this.coursewarePanel.SetAutoAdaptiveImageSize(value); }

        /// <summary>
        /// 右键菜单文字是否使用英语。
        /// </summary>
        [Description("右键菜单文字是否使用英语。")]
        [Category("SOLTADEX")]
        public bool ContextMenuEnglish
        {
            // The getter reads the language flag (GetIsAlternateLanguage) that the setter's
            // ApplyLocalization stores.
            get => this.PageCanvas.GetIsAlternateLanguage();
            set
            {
                // The toolbar's menu language and the courseware panel's menu language are set
                // together so the two stay in step. The getter reads only the toolbar side.
                this.PageCanvas.ApplyLocalization(value);
                this.coursewarePanel.SetContextMenuEnglish(value);
            }
        }

        /// <summary>
        /// 如果他人新建了一个view，则自动选中该view，并调节滚动条使其在可视区域内。
        /// </summary>
        [Description("如果他人新建了一个view，则自动选中该view，并调节滚动条使其在可视区域内。")]
        [Category("SOLTADEX")]
        public bool FocusOnNewViewByOther { get => this.PageCanvas.Canvas().FocusOnNewViewByOther; set => this.PageCanvas.Canvas().FocusOnNewViewByOther = value; }

        /// <summary>
        /// 是否显示白板页的边框。
        /// </summary>
        [Category("SOLTADEX")]
        [Description("是否显示白板页的边框。")]
        public bool DisplayPageBorder { get => this.PageCanvas.Canvas().DisplayBorder; set => this.PageCanvas.Canvas().DisplayBorder = value; }

        #region private field: zoomFactor
        /// <summary>
        /// Cached copy of the last value set. The getter returns this field and does not read the
        /// canvas back; before any set it holds the enum's default value.
        /// </summary>
        private WhiteBoardZoomFactor zoomFactor;
        /// <summary>
        /// 白板页面的缩放比例。
        /// </summary>
        [Description("白板页面的缩放比例。")]
        [Category("SOLTADEX")]
        public WhiteBoardZoomFactor ZoomFactor
        {
            get => this.zoomFactor;
            set
            {
                this.zoomFactor = value;
                // The cast to PageZoomFactor carries the numeric value over, so the two enums must
                // line up member by member.
                this.PageCanvas.Canvas().SetScacle((PageZoomFactor)value);
            }
        }
        #endregion

        /// <summary>
        /// 白板背景色。默认：White
        /// </summary>
        [Category("SOLTADEX")]
        [Description("白板背景色。默认：White")]
        public System.Drawing.Color BackgroundColor { get => this.PageCanvas.Canvas().BackgroundColor; set => this.PageCanvas.Canvas().BackgroundColor = value; }

        /// <summary>
        /// 课件图片的左上角位置。
        /// </summary>
        [Description("课件图片的左上角位置。")]
        [Category("SOLTADEX")]
        public System.Drawing.Point CoursewareImageLocation
        {
            get => this.connector.CoursewareImageLocation;
            set => this.connector.CoursewareImageLocation = value;
        }

        #region private field:lazyLoadCourserwareImage
        /// <summary>
        /// The getter returns this field. The setter also pushes each value to the courseware
        /// panel.
        /// </summary>
        private bool lazyLoadCoursewareImage;
        /// <summary>
        /// 是否启用延迟加课件图片。默认：true.
        /// </summary>
        [Category("SOLTADEX")]
        [Description("是否启用延迟加载课件图片。默认：true.")]
        public bool LazyLoadCoursewareImage
        {
            get => this.lazyLoadCoursewareImage;
            set
            {
                // While connected, only setting the current value again is allowed. For example,
                // with the field false and a live connection, setting true throws and setting
                // false passes and is re-applied.
                if (value != this.lazyLoadCoursewareImage && this.Connected)
                {
                    throw new Exception("不能在当前状态下进行设置。");
                }

                this.lazyLoadCoursewareImage = value;
                // The panel receives the value even when it is unchanged.
                this.coursewarePanel.SetLazyLoadImage(value);
            }
        }
        #endregion

        /// <summary>
        /// 获取当前的白板图片。
        /// </summary>
        /// <returns></returns>
        public Bitmap GetCurrentImage()
        {
            // Returns null while disconnected. Otherwise the connector's DrawPage callback renders
            // into a bitmap of PageSize; the null page argument differs from GetPageImage, which
            // passes an explicit index.
            if (this.Connected == false) return null;
            return PaintHelper.SavePageAsBitmap(this.connector.PageSize, connector.DrawPage, null);
        }

        public Bitmap GetPageImage(int pageIndex)
        {
            Bitmap returnValue;
            if (this.Connected)
            {
                // The index is handed unchanged to the render helper together with the connector's
                // drawing callback.
                returnValue = PaintHelper.SavePageAsBitmap(this.connector.PageSize, connector.DrawPage, pageIndex);
            }
            else
            {
                returnValue = null;
            }
            return returnValue;
        }

        #endregion

        #endregion

        #region 方法
        /// <summary>
        /// 删除指定位置上的计算图元。
        /// </summary>
        public void RemoveView(System.Drawing.Point location)
        {
            // Like the other editing methods, this returns silently while disconnected and throws
            // nothing.
            if (this.Connected == false) return;

            this.PageCanvas.Canvas().RemoveView(location);
        }

        /// <summary>
        /// 删除当前白板页面。
        /// </summary>
        public void RemovePage()
        {
            if (this.Connected == false) return;
            // Page removal also requires IsManager, which is read from the courseware panel.
            if (this.IsManager == false) return;

            this.PageCanvas.Canvas().RemovePage();
        }

        /// <summary>
        /// 擦除当前白板页上全部的绘制结果。
        /// </summary>
        public void ClearCurrentPage()
        {
            if (this.Connected == false) return;

            this.PageCanvas.Canvas().Clear();
        }

        /// <summary>
        /// 新建一个白板页。为了便于查找用户的操作轨迹，建议每个用户都在自己的新白板页上进行书写操作。如果白板页中还存在当前用户自己绘制的计算图元，应该先调用ClearCurrentPage()方法进行当前页的擦除操作后，再调用该方法。
        /// </summary>
        public void NewPage()
        {
            if (this.Connected == false) return;
            // As with RemovePage, only a connected manager can create pages. Other callers get a
            // silent no-op.
            if (this.IsManager == false) return;

            this.PageCanvas.Canvas().NewPage();
        }

        /// <summary>
        /// 按横方向移动当前被选择的计算图元之间的距离。
        /// </summary>
        public void SortH()
        {
            // Not gated on Connected, so it acts on the canvas in any state. SortV behaves the
            // same way.
            this.PageCanvas.Canvas().SortH();
        }

        /// <summary>
        /// 按纵方向移动当前被选择的计算图元之间的距离。
        /// </summary>
        public void SortV()
        {
            this.PageCanvas.Canvas().SortV();
        }

        /// <summary>
        /// 切换激光笔状态。
        /// </summary>
        /// <returns>返回新的激光笔是否启用。如果启用为true，否则为false。</returns>
        public bool ChangeLaserPointerState()
        {
            // The return value is the canvas's new laser pointer state after toggling.
            return this.PageCanvas.Canvas().ChangeLaserPointerState();
        }

        /// <summary>
        /// 在白板上添加图片（图片自动位于白板的左上角）。如果不存在可显示的区域，则失败并返回null。否则返回插入的图片视图的唯一ID （调用RotateImage时应使用到）。
        /// </summary>
        public string InsertImage(Image img)
        {
            string returnValue;
            if (this.Connected == false)
            {
                returnValue = null;
            }
            else
            {
                // Wraps the CPF image in a SoltadexImage sized from the image's own width and
                // height. The null location lets the canvas choose where to place it. A null image
                // throws here when connected.
                returnValue = this.PageCanvas.Canvas().InsertImage(new SoltadexImage() { Target = img, Size = new System.Drawing.Size(img.Width, img.Height) }, null);
            }
            return returnValue;
        }

        /// <summary>
        /// 在白板上添加图片（图片的左上角位于位置一）。如果不存在可显示的区域，则失败并返回null。否则返回插入的图片视图的唯一ID （调用RotateImage时应使用到）。
        /// </summary>
        public string InsertImage(Image img, System.Drawing.Point location)
        {
            // The loop body returns on its first pass, so it acts as an if: connected gives the
            // canvas result, disconnected gives null.
            while (this.Connected)
            {
                return this.PageCanvas.Canvas().InsertImage(new SoltadexImage() { Target = img, Size = new System.Drawing.Size(img.Width, img.Height) }, location);
            }
            return null;
        }

        /// <summary>
        /// 在白板上通过文件窗口选择一张图片显示在适当的位置。如果不存在可显示的区域，则失败并返回null。否则返回插入的图片视图的唯一ID （调用RotateImage时应使用到）。
        /// </summary>
        public string InsertImageFromFile()
        {
            while (this.Connected)
            {
                // Opens the picture insertion flow with a null argument and blocks the calling
                // thread until the task finishes.
                var task = this.PageCanvas.InsertPictureAsync(null);
                // Wait rethrows any failure of the task wrapped in an AggregateException.
                task.Wait();
                return task.Result;
            }
            return null;
        }

        /// <summary>
        /// 旋转计算图元。
        /// </summary>
        /// <param name="imageViewID">图片视图对象的唯一ID。</param>
        /// <param name="angle">旋转的角度。</param>
        public void RotateImage(string imageViewID, RotateAngle angle)
        {
            // Not gated on Connected. The ID is the value an InsertImage overload returned.
            this.PageCanvas.Canvas().RotateView(imageViewID, angle);
        }

        /// <summary>
        /// 删除所有被选中的计算图元。
        /// </summary>
        public void RemoveSelectedViews()
        {
            if (this.Connected == false) return;

            this.PageCanvas.Canvas().RemoveSelectedViews();
        }

        /// <summary>
        /// 设置当前选取的计算图元类型。
        /// </summary>
        /// <param name="viewType">计算图元类型。</param>
        public void SetCurrentViewType(ViewType viewType)
        {
            this.PageCanvas.Canvas().SetCurrentViewType(viewType);
        }

        /// <summary>
        /// 设置直线的格式。
        /// </summary>
        /// <param name="lineDash">如果直线格式为false时，则直线是实线，否则直线是虚线。</param>
        public void SetLineDash(bool lineDash)
        {
            this.PageCanvas.Canvas().SetLineDash(lineDash);
        }

        /// <summary>
        /// 设置线条宽度。
        /// </summary>
        /// <param name="lineWidth">线条宽度。</param>
        public void SetLineWidth(int lineWidth)
        {
            this.PageCanvas.Canvas().SetLineWidth(lineWidth);
        }

        /// <summary>
        /// 设置文本视图的默认最小尺寸。
        /// </summary>
        public void SetTextBoxMinSize(System.Drawing.Size minSize)
        {
            this.PageCanvas.Canvas().SetTextBoxMinSize(minSize);
        }

        /// <summary>
        /// 设置填充颜色。
        /// </summary>
        public void SetFilledColor(System.Drawing.Color filledColor)
        {
            this.PageCanvas.Canvas().SetFilledColor(filledColor);
        }

        /// <summary>
        /// 设置线条颜色。
        /// </summary>
        public void SetLineColor(System.Drawing.Color lineColor)
        {
            this.PageCanvas.Canvas().SetLineColor(lineColor);
        }

        /// <summary>
        /// 设置字体格式。
        /// </summary>
        public void SetTextFormat(CPF.Drawing.Font font, System.Drawing.Color color)
        {
            // Only the family and size are taken from the CPF font, combined with the given color.
            // Other font attributes are not carried into the TextFont.
            this.PageCanvas.Canvas().SetTextFormat(new TextFont(font.FontFamily, font.FontSize, color));
        }

        /// <summary>
        /// 上传课件到OMCS系统。该方法弹出本地文件选择窗口，如果上传成功，会自动加载该课件并切换到课件第一页。
        /// </summary>
        public void UploadCourseware()
        {
            // Upload, open, close and delete calls are handed straight to the courseware panel
            // without a Connected check.
            this.coursewarePanel.UploadCourseware();
        }

        /// <summary>
        /// 上传课件到OMCS系统。如果上传成功，会自动加载该课件并切换到课件第一页。
        /// </summary>
        public void UploadCourseware(string coursewareFilePath)
        {
            this.coursewarePanel.UploadCourseware(coursewareFilePath);
        }

        /// <summary>
        /// 获取当前室间的全部课件列表。
        /// </summary>
        public List<CoursewareItem> GetCoursewares()
        {
            return this.coursewarePanel.GetCoursewares();
        }

        /// <summary>
        /// 打开一个课件。如果打开成功会自动切换到课件第一页。
        /// </summary>
        public void OpenCourseware(string coursewareFileName)
        {
            coursewarePanel.OpenCourseware(coursewareFileName);
        }

        /// <summary>
        /// 打开一个课件。如果打开成功会自动切换到课件第一页。
        /// </summary>
        public void OpenCoursewareFromUrl(string coursewareUrl)
        {
            coursewarePanel.OpenCoursewareFromUrl(coursewareUrl);
        }

        /// <summary>
        /// 关闭当前课件。
        /// </summary>
        public void CloseCurrentCourseware()
        {
            coursewarePanel.CloseCurrentCourseware();
        }

        /// <summary>
        /// 删除一个课件。
        /// </summary>
        /// <param name="coursewareFileName"></param>
        public void DeleteCourseware(string coursewareFileName)
        {
            coursewarePanel.DeleteCourseware(coursewareFileName);
        }

        /// <summary>
        /// 获取当前课件的页数量。
        /// </summary>
        /// <returns></returns>
        public int GetPageCount()
        {
            // The count comes from the connector, not from the courseware panel.
            return this.connector.GetPageCount();
        }

        /// <summary>
        /// 当成功打开课件时触发该事件。
        /// </summary>
        public event CbGeneric<string> CoursewareOpened
        {
            add
            {
                // Handlers are stored by the courseware panel, which raises the event itself.
                this.coursewarePanel.AddCoursewareOpened(value);
            }
            remove
            {
                this.coursewarePanel.RemoveCoursewareOpened(value);
            }
        }

        /// <summary>
        /// 可以将视频采集器作为背景，配合白板使用。
        /// </summary>
        /// <param name="connector"></param>
        public void SetBackVideoConnector(IVideoConnector connector)
        {
            // The parameter shadows the field, so this.connector names the inner whiteboard
            // connector and the argument is the video connector passed on to it.
            this.connector.SetBackVideoConnector(connector);
        }

        /// <summary>
        /// 启用或禁用白板绘制，切换当前白板页为指定的Page。如果enabled为false则不绘制（界面涂灰）。
        /// </summary>
        public void ChangeWhiteBoardState(Page page, bool enabled)
        {
            // Queues the real work, UiSafe_ChangeWhiteBoardState, onto the UI thread, so this may
            // be called from any thread.
            UiSafeInvoker.ActionOnUI<Page, bool>(new CbGeneric<Page, bool>(UiSafe_ChangeWhiteBoardState), page, enabled);
        }

        /// <summary>
        /// Public so a caller already on the UI thread can run the change directly without queuing.
        /// </summary>
        public void UiSafe_ChangeWhiteBoardState(Page page, bool enabled)
        {
            // The page is switched only when it is enabled and a page is given. Otherwise just the
            // page boundary is refreshed. For example, OnCoursewareProcessed passes null, so even
            // with enabled true it takes the else branch.
            if (enabled && page != null)
            {
                PageCanvas.Canvas().SetPage(page);
            }
            else
            {
                PageCanvas.Canvas().OnPageBoundaryChanged();
            }

            // The enabled flag and a repaint are applied on both branches.
            this.PageCanvas.IsEnabled = enabled;
            this.PageCanvas.Invalidate();

            // While the panel is processing, the wait cursor is set directly. Otherwise the cursor
            // goes through SetCursorState, which queues again: Arrow when connected, No when not.
            if (this.coursewarePanel.IsProcessing())
            {
                this.Cursor = CPF.Cursors.Wait;
            }
            else
            {
                this.SetCursorState(this.Connected ? SoltadexCursor.Arrow : SoltadexCursor.No);
            }
        }
        /// <summary>
        /// 设置白板的光标状态。
        /// </summary>
        /// <param name="cursor">光标枚举。</param>
        public void SetCursorState(SoltadexCursor cursor)
        {
            // Same UI-thread marshalling as ChangeWhiteBoardState. The conversion happens in
            // UiSafe_SetCursorState.
            UiSafeInvoker.ActionOnUI<SoltadexCursor>(new CbGeneric<SoltadexCursor>(UiSafe_SetCursorState), cursor);
        }

        /// <summary>
        /// 设置白板的光标状态。
        /// </summary>
        /// <param name="cursor">光标枚举。</param>
        public void UiSafe_SetCursorState(SoltadexCursor cursor)
        {
            // The helper converts the cursor value, and the result is cast to a CPF Cursor, so the
            // helper must return that type.
            this.Cursor = (Cursor)CpfPaintHelper.Singleton.ConvertSoltadexCursor(cursor);
        }

        /// <summary>
        /// 刷新白板。
        /// </summary>
        public void RefreshWhiteboard()
        {
            // Queues only a repaint of the canvas and changes no state.
            UiSafeInvoker.ActionOnUI(new CbGeneric(this.UiSafe_RefreshWhiteboard));
        }
        /// <summary>
        /// 刷新白板。
        /// </summary>
        public void UiSafe_RefreshWhiteboard()
        {
            this.PageCanvas.Invalidate();
        }

        /// <summary>
        /// 已和白板使用的课件.
        /// </summary>
        public bool CoursewareUsed => this.coursewarePanel.GetCoursewareUsed();

        /// <summary>
        /// 白板工作空间
        /// </summary>
        public WorkSpaceDevice WorkSpaceDevice => this.PageCanvas.Canvas().WorkSpaceDevice;




        #region private field: toDispose
        private bool isDisposed = false;

        /// <summary>
        /// Dispose
        /// </summary>
        public bool IsDisposed { get => isDisposed; set => isDisposed = value; }
        #endregion

        /// <summary>
        /// 在白板上显示一条文本信息。
        /// </summary>
        /// <param name="msg"></param>
        public void DisplayErrorMessage(string msg)
        {
            this.coursewarePanel.DisplayErrorMessage(msg);
        }

        /// <summary>
        /// 清空白板数据。
        /// </summary>
        public void ClearWork()
        {
            this.coursewarePanel.ClearWork();
        }

        /// <summary>
        /// The courseware panel takes its root path, image converter factory and logger from the
        /// manager the connection begins with (the one SetMultimediaManager gave, else the
        /// singleton, kept from then on as the connector keeps it), so that manager must be set up
        /// before this is called.
        /// </summary>
        public void Initialize4CoursewarePanel()
        {
            // The chained assignment stores the singleton fallback in the field, so
            // SetWork4CoursewarePanel later reads the same manager.
            var mgr = this.multimediaManager = this.multimediaManager ?? SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton();
            // The panel is given PageCanvas, so courseware pages are drawn on the same canvas this
            // control shows.
            coursewarePanel.Initialize(mgr.CoursewaresRootPath, this.PageCanvas, mgr.ImageConverterFactory, mgr.GetLogger());
        }

        /// <summary>
        /// The current user ID comes from the same manager.
        /// </summary>
        public void SetWork4CoursewarePanel(string roomID, Work work)
        {
            // Reads the stored manager as-is. If neither SetMultimediaManager nor
            // Initialize4CoursewarePanel ran, it is null and the next line throws.
            var mgr = this.multimediaManager;
            coursewarePanel.SetWork(mgr.CurrentUserID, roomID, work);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// 设置文本格式。
        /// </summary>
        /// <param name="font"></param>
        public void SetTextFormat(TextFont font)
        {
            // Passes the TextFont through unchanged, keeping its own color, unlike the overload
            // that takes a CPF font and a separate color.
            this.PageCanvas.Canvas().SetTextFormat(font);
        }
        #endregion

    }
}
