/*
 * A small CPF control that shows courseware transfer status as a text line, a progress bar and a
 * cancel button laid out in a horizontal stack. Each public ICoursewareTransferView method passes
 * its arguments through UiSafeInvoker.ActionOnUI to a matching method that changes the controls.
 * ResetTotalProgress starts a file's display, UpdateFileProgress advances it, and
 * ApplyTransferCompleted or ApplyTransferError ends it. Cancel clicks and the window's closing are
 * passed out as the CancelClicked and Disposed events.
 */
namespace App.CoursewareTransfer.Views
{
	using CPF;
	using CPF.Controls;
	using CPF.Design;
	using CPF.Drawing;
    using ESBasic;
    using ESBasic.Helpers;
    using global::Imaging;
    using SOLTADEX.CoursewareTransfer.Passive;
    using System;
    using System.Collections.Generic;

    [DesignerLoadStyle("res://SOLTADEX.Cpf/Resources/Stylesheet1.css")]
	internal class CoursewareTransferView : Control, ICoursewareTransferView
	{
		//-----Event-----
		public event CbGeneric Disposed;

		public event CbGeneric CancelClicked;

		/// <summary>
		/// These four are looked up by name after the layout is built, and they stay null in design
		/// mode, where InitializeComponent returns before the lookup.
		/// </summary>
		private StackPanel contentPanel;
		private TextBlock tBlock;
		private ProgressBar progressBar;
		private Button btnCancel;
		/// <summary>
		/// Holds the text foreground from before the first error, so ApplyDownloadState can restore
		/// it.
		/// </summary>
		private ViewFill normalForeground;
		/// <summary>
		/// True while tBlock shows the red error colour.
		/// </summary>
		private bool errorShown;

		//-----Component-----
		protected override void InitializeComponent()
		{
            this.Height = 24;
            this.Width = 200;

			this.CommandContext = this;
			this.Background = Color.White;
			this.Children.Add(new StackPanel()
			{
				Size = SizeField.Fill,
				Name = "tBlock1",
				PresenterFor = this,
				MarginRight = 0,
				MarginTop = 0,
				Orientation = Orientation.Horizontal,
				Children = {
					new TextBlock()
					{
						Name = "tBlock",
						PresenterFor = this,
						Text = "文件传输进度:",
						VerticalAlignment = VerticalAlignment.Center
					},
					new ProgressBar()
					{
						Name = "progressBar",
						PresenterFor = this,
						Width = 140,
						Height = 24,
						Margin = "6px 0  6px 0"
					},
					new Button()
					{
						Name = "btnCancel",
						PresenterFor = this,
						Content = new Picture()
                        {
                            Stretch = Stretch.UniformToFill,
                            Height = 20,
                            Width = 20,
                            Source = "/SOLTADEX.Cpf/Resources/delete.png"
                        },
						Margin = "6px 0  6px 0",
						Width = 20,
						Height = 20,
						Classes = "BtnBorder",
						Commands = { { "Click", this.CancelButton_Click } }
					}
				}
			});

			if (this.DesignMode)
			{
				return;
			}

			this.contentPanel = this.FindPresenterByName<StackPanel>("tBlock1");
			this.tBlock = this.FindPresenterByName<TextBlock>("tBlock");
			this.progressBar = this.FindPresenterByName<ProgressBar>("progressBar");
			this.btnCancel = this.FindPresenterByName<Button>("btnCancel");

            var window = (CPF.Controls.Window)this.Root;
            window.Closing += Window_Closing;
        }

        /// <summary>
        /// InitializeComponent attaches this handler to the root window's Closing event. It raises
        /// Disposed and leaves the close itself unchanged.
        /// </summary>
        private void Window_Closing(object sender, ClosingEventArgs e)
        {
            Disposed?.Invoke();
        }

        private void CancelButton_Click(CpfObject sender, object args)
        {
            RaiseCancelClicked();
        }

        //-------Interface ICoursewareTransferView---
        public void ShowFileTransProgress(string path, ulong totalCount, ulong transferredCount)
        {
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI<string, ulong, ulong>(this.UpdateFileProgress, path, totalCount, transferredCount);
        }

        public void UpdateFileProgress(string file, ulong totalCount, ulong transferredCount)
        {
            // The scale is reset on every call, so Maximum follows the byte total passed in. For
            // example, a total of 2000 with 500 transferred fills a quarter of the bar.
            this.progressBar.Minimum = 0;
            this.progressBar.Maximum = totalCount;
            this.progressBar.Value = transferredCount;
        }

        private void RaiseCancelClicked()
        {
            CancelClicked?.Invoke();
        }

        public void SetVisiable(bool visible)
        {
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI<bool>(this.SetVisibleOnUi, visible);
        }

        public void SetVisibleOnUi(bool visible)
        {
            this.Visibility = ControlExtensions.ToVisibility(visible);
        }

        public void SetState4Downloading(string text, bool showCancelBtn)
        {
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI<string, bool>(this.ApplyDownloadState, text, showCancelBtn);
        }

        public void ApplyDownloadState(string text, bool showCancelBtn)
        {
            // Every new transfer starts here, so the foreground an error turned red is put back.
            if (this.errorShown)
            {
                this.tBlock.Foreground = this.normalForeground;
                this.errorShown = false;
            }
            this.tBlock.Text = text;
            // When showCancelBtn is true, only the progress bar is shown. When it is false, no
            // visibility is changed.
            if (showCancelBtn)
            {
                this.progressBar.Visibility = ControlExtensions.ToVisibility(true);
            }
        }

        public void OnTransferDisruptted(string file, string errorInfo)
        {
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI<string, string>(this.ApplyTransferError, file, errorInfo);
        }

        public void ApplyTransferError(string file, string errorInfo)
        {
            // An error hides the cancel button and the progress bar and clears the bar's tooltip.
            this.btnCancel.Visibility = ControlExtensions.ToVisibility(false);
            // The usual foreground is kept so that ApplyDownloadState can put it back.
            if (!this.errorShown)
            {
                // The foreground is saved only on the first error, so repeated errors never store
                // red as the normal colour.
                this.normalForeground = tBlock.Foreground;
                this.errorShown = true;
            }
            tBlock.Foreground = Color.Red;
            tBlock.Text = errorInfo;
            this.progressBar.ToolTip = null;
            this.progressBar.Visibility = ControlExtensions.ToVisibility(false);
        }

        public void ShowNewTotalProgress(List<string> pathes, int currentIndex, bool isUpload)
        {
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI<List<string>, int, bool>(this.ResetTotalProgress, pathes, currentIndex, isUpload);
        }

        public void ResetTotalProgress(List<string> pathes, int currentIndex, bool isUpload)
        {
            // Each new file starts on a 0 to 100 scale, which UpdateFileProgress later replaces
            // with the byte total.
            this.progressBar.Minimum = 0;
            this.progressBar.Maximum = 100;
            this.progressBar.Value = 0;
            this.progressBar.Visibility = ControlExtensions.ToVisibility(true);
            this.btnCancel.Visibility = ControlExtensions.ToVisibility(true);
            // currentIndex must be a valid index into pathes, or the list indexer throws.
            this.progressBar.ToolTip = FileHelper.GetFileNameNoPath(pathes[currentIndex]);
            // num is one-based. A single path at index 0 gets the short text with no counts, while
            // three paths at index 1 give the numbered form with 2 and 3.
            int num = currentIndex + 1;
            if (pathes.Count == 1 && num == 1)
            {
                this.tBlock.Text = string.Format("正在{0}课件。", isUpload ? "上传" : "下载");
                return;
            }
            this.tBlock.Text = string.Format("正在{0}第{1}/{2}个课件。", isUpload ? "上传" : "下载", num, pathes.Count);
        }

        public void OnTransferCompleted(string file, bool isUpload)
        {
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI<string, bool>(this.ApplyTransferCompleted, file, isUpload);
        }

        public void ApplyTransferCompleted(string file, bool isUpload)
        {
            // Completion hides the bar and the cancel button and clears the tooltip, but leaves
            // the text colour as it was.
            this.tBlock.Text = string.Format("{0}课件完成。", isUpload?"上传":"下载");

            this.progressBar.Visibility = ControlExtensions.ToVisibility(false);
            this.progressBar.ToolTip = null;
            this.btnCancel.Visibility = ControlExtensions.ToVisibility(false);
        }
    }
}
