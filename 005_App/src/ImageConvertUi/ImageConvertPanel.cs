/*
 * Shows a status strip with a message line and a progress bar for page-by-page conversion. Each
 * public setter passes its work to UiSafeInvoker.ActionOnUI, which calls the matching Apply method
 * that changes the controls. The fields those methods use are filled only when InitializeComponent
 * runs outside design mode. Closing the hosting window raises Disposed.
 */
namespace ImageConvertUi
{
    using CPF;
    using CPF.Charts;
    using CPF.Controls;
    using CPF.Drawing;
    using CPF.Drawing;
    using CPF.Input;

    using System.Runtime.CompilerServices;

    using SOLTADEX.Cpf;
    using SOLTADEX.Passive.WhiteBoard;
    using ESBasic;

    [CPF.Design.DesignerLoadStyleAttribute("res://SOLTADEX.Cpf/Resources/Stylesheet1.css")]
    internal class ImageConvertPanel : CPF.Controls.Control, SOLTADEX.Passive.WhiteBoard.IImageConvertPanel
    {
        private CPF.Controls.StackPanel messagePanel;
        private CPF.Controls.TextBlock messageText;
        private CPF.Controls.ProgressBar progressBar;

        public event CbGeneric Disposed;
        /// <summary>
        /// Outside design mode, Root must already be a Window here, or the cast throws. The
        /// controls are looked up by the Name values set in the tree just above.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.Height = 24f;
            this.Width = 140;
            this.Background = CPF.Drawing.Color.White;
            this.Children.Add(new CPF.Controls.StackPanel
            {
                Size = CPF.SizeField.Fill,
                Name = "panelM",
                PresenterFor = this,

                MarginRight = 0f,
                MarginTop = 0,
                Orientation = Orientation.Horizontal,

                Children =
                {
                    new CPF.Controls.TextBlock {VerticalAlignment=VerticalAlignment.Center,Name="textM", PresenterFor=this,Text="Converting to Image with Pringter..."},

                    new CPF.Controls.ProgressBar {Name="progressM", PresenterFor=this, Height=12, Width=100, Margin= "10, 0, 0, 0" },
                }
            });

            if (!this.DesignMode)
            {
                this.messagePanel = this.FindPresenterByName<CPF.Controls.StackPanel>("panelM");
                this.messageText = this.FindPresenterByName<CPF.Controls.TextBlock>("textM");
                this.progressBar = this.FindPresenterByName<CPF.Controls.ProgressBar>("progressM");
                var window = (CPF.Controls.Window)this.Root;
                window.Closing += OnWindowClosing;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnWindowClosing(object sender, CPF.Controls.ClosingEventArgs e)
        {
            // Subscribers learn of teardown when the window closes, not when the control itself is
            // disposed.
            Disposed?.Invoke();
        }

        public void SetVisiable(bool isVisibe)
        {
            UiSafeInvoker.ActionOnUI(this.ApplyVisibility, isVisibe);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyVisibility(bool isVisibe)
        {
            this.Visibility = Imaging.ControlExtensions.ToVisibility(isVisibe);
            this.progressBar.Visibility = Imaging.ControlExtensions.ToVisibility(true);
        }

        public void ShowTipMessage(string message, bool isProgressVisible)
        {
            UiSafeInvoker.ActionOnUI(this.ApplyTipMessage, message, isProgressVisible);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyTipMessage(string message, bool isProgressVisible)
        {
            this.messageText.Text = message;
            this.progressBar.Visibility = Imaging.ControlExtensions.ToVisibility(isProgressVisible);
        }

        public void OnProgressChanged(int currentPage, int totalPageCount)
        {
            UiSafeInvoker.ActionOnUI(this.ApplyProgress, currentPage, totalPageCount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyProgress(int currentPage, int totalPageCount)
        {
            // Maximum is set before Value, so the value stays within range. For example, page 3 of
            // 10 fills the bar to 30%.
            this.progressBar.Maximum = totalPageCount;
            this.progressBar.Minimum = 0;
            this.progressBar.Value = currentPage;
        }

        public void ShowMessageBox(string message)
        {
            CPF.Controls.MessageBox.Show(message, null, null);
        }
    }
}
