/*
 * Keeps an inner WrapPanel at the aspect ratio of a standard size, 32 by 19, inside whatever area
 * this control gets, and centres it with equal margins on the side that has spare room.
 * InitializeComponent builds a Grid holding the panel named "wrapPanel", and outside design mode
 * SetComponent looks it up into flowLayoutPanel. Each DesiredSizeChanged sets the standard size
 * and then calls UserControl_SizeChanged, which resizes the panel and raises videoPanelSizeChange
 * with its new width and height. Until the lookup has run, resizing does nothing.
 */
using System;
using CPF.Controls;
using CPF.Design;
using CPF;
using System.Security.Cryptography;
using GALREDEX;
using CPF.Drawing;

namespace GALREDEX.ClientLinux.Tools
{
    /// <summary>
    /// AutoScaleContainer 从OVCS复制而来
    /// 完美满足了自动缩放的需求，FLowLayout建议使用仰视方向
    /// 在FlowLayout.ItemsSource内增加一个元素会导致位置重新排
    /// 在给定宽度时,增加一个元素，Container的大小是确定的，然后缩放
    /// 给定高度时，自动向左侧延伸
    /// 缺点是没有全填充，但是总是选择了合适的填充空间
    /// </summary>
    [DesignerLoadStyle("res://GALREDEX.ClientLinux/Resource/Stylesheet1.css")]
    public class AutoScaleContainer : Control
    {
        /// <summary>
        /// Raised after every resize that changes the panel, carrying the panel's final width and
        /// height.
        /// </summary>
        public event ESBasic.CbGeneric<CPF.Drawing.Size> videoPanelSizeChange;

        /// <summary>
        /// Holds the aspect ratio the panel keeps; it starts as zero, so SetStandardSize must run
        /// before UserControl_SizeChanged divides by it.
        /// </summary>
        CPF.Drawing.Size standardSize;
        /// <summary>
        /// 标准方式是32/19,如果比它宽，则有空白，反之，则溢出。如果超过边界，则出现滚动条,正好相等则正好合适
        /// </summary>
        public void UserControl_SizeChanged()
        {
            if (this.flowLayoutPanel == null)
                return;
            // Each ratio tells how many standard units fit along that side; the smaller one
            // decides which side the panel touches.
            float deltaW = (float)(this.ActualSize.Width / this.standardSize.Width);
            float deltaH = (float)(this.ActualSize.Height / this.standardSize.Height);
            // Only an exact float match takes this branch, where the panel fills the whole control
            // with no margins.
            if (deltaW == deltaH)
            {
                this.flowLayoutPanel.Width = this.ActualSize.Width;
                this.flowLayoutPanel.Height = this.ActualSize.Height;
                this.flowLayoutPanel.MarginLeft = 0;
                this.flowLayoutPanel.MarginRight = 0;
                this.flowLayoutPanel.MarginTop = 0;
                this.flowLayoutPanel.MarginBottom = 0;
                this.videoPanelSizeChange?.Invoke(new CPF.Drawing.Size(flowLayoutPanel.Width.Value, flowLayoutPanel.Height.Value));
            }
            else if (deltaW < deltaH)//touch width
            {
                // For example, 640x480 against 32x19 gives deltaW 20 and deltaH about 25.26, so
                // the height becomes (int)(20 * 19) = 380 and each vertical margin is (480 - 380)
                // / 2 = 50.
                int height = (int)(deltaW * standardSize.Height);
                this.flowLayoutPanel.Width = this.ActualSize.Width;
                this.flowLayoutPanel.Height = height;
                this.flowLayoutPanel.MarginLeft = 0;
                this.flowLayoutPanel.MarginRight = 0;
                this.flowLayoutPanel.MarginTop = (this.ActualSize.Height - height) / 2;
                this.flowLayoutPanel.MarginBottom = (this.ActualSize.Height - height) / 2;
                this.videoPanelSizeChange?.Invoke(new CPF.Drawing.Size(flowLayoutPanel.Width.Value, flowLayoutPanel.Height.Value));
            }
            else
            {
                // For example, 1000x380 against 32x19 gives deltaW 31.25 and deltaH 20, so the
                // width becomes (int)(20 * 32) = 640 and each side margin is (1000 - 640) / 2 =
                // 180.
                int width = (int)(deltaH * this.standardSize.Width);
                // A negative width leaves the panel as it was and raises no event.
                if (width < 0)
                {
                    return;
                }
                this.flowLayoutPanel.Width = width;
                this.flowLayoutPanel.Height = this.ActualSize.Height;
                this.flowLayoutPanel.MarginLeft = (this.ActualSize.Width - width) / 2;
                this.flowLayoutPanel.MarginRight = (this.ActualSize.Width - width) / 2;
                this.flowLayoutPanel.MarginTop = 0;
                this.flowLayoutPanel.MarginBottom = 0;
                this.videoPanelSizeChange?.Invoke(new CPF.Drawing.Size(flowLayoutPanel.Width.Value, flowLayoutPanel.Height.Value));
            }
        }
        public void SetStandardSize(CPF.Drawing.Size _standardSize)
        {
            this.standardSize = _standardSize;
        }
        private CPF.Controls.WrapPanel flowLayoutPanel;
        protected override void InitializeComponent()
        {
            this.CommandContext = this;
            this.DataContext = this;
            this.Background = CPF.Drawing.Color.White;
            this.Size = CPF.SizeField.Fill;
            Children.Add(new Grid()
            {
                Size = CPF.SizeField.Fill,
                MarginTop = 0,
                MarginBottom = 0,
                MarginLeft = 0,
                MarginRight = 0,
                Children =
                {
                    new WrapPanel()
                    {
                         Orientation =  CPF.Controls.Orientation.Horizontal,
                         Width = 890,
                         Height = 548,
                         MarginLeft = 0,
                         MarginRight = 0,
                         MarginBottom = 0,
                         MarginTop = 0,
                         Visibility = CPF.Visibility.Visible,
                         Name = "wrapPanel",
                         PresenterFor = this,
                    }//flowLayoutPanel
                },
            });

            if (!DesignMode)
                SetComponent();

            this.DesiredSizeChanged += AutoScaleContainer_DesiredSizeChanged;
        }
        /// <summary>
        /// Sets the 32:19 standard on each call, so UserControl_SizeChanged never divides by a zero
        /// size from here.
        /// </summary>
        public void AutoScaleContainer_DesiredSizeChanged(object sender, EventArgs e)
        {
            float v34 = 32;
            float v19 = 19;
            SetStandardSize(new CPF.Drawing.Size(v34, v19));
            // Skips the resize while the control has no area yet.
            if (this.ActualSize.Width > 0 && this.ActualSize.Height > 0)
                UserControl_SizeChanged();
        }
        public CPF.Controls.WrapPanel FlowLayoutPanel
        {
            get
            {
                return flowLayoutPanel;
            }
        }
        public void SetComponent()
        {
            flowLayoutPanel = FindPresenterByName<CPF.Controls.WrapPanel>("wrapPanel");
        }
        protected override void OnInitialized()
        {
            base.OnInitialized();
        }
    }
}
