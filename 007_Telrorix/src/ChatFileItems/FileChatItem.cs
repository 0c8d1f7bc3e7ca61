/*
 * Draws a file-transfer message in a chat view as a bordered box with the file-type icon, a
 * shortened file name, the size, a progress bar and a row of link labels whose visibility follows
 * the transfer state. The links are created the first time the main body changes with a measurable
 * file name, and they are repositioned on every later change. The host drives the item through
 * SetTransferState and UpdateTransferProgress. Mouse events are shifted by the scroll offset and
 * passed to the links, and link clicks are raised through one combined callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using Telrorix.ChatRendering;
using ESBasic;
using ESBasic.Helpers;
namespace ChatFileItems
{
	//文件消息。
	internal class FileChatItem : BaseChatItem
	{
		#region 事件。
		/// <summary>
		/// Multicast callback raised on a link click with the message ID, the button type, whether
		/// the local user is the speaker, and the file name; it is null while no handler is
		/// attached.
		/// </summary>
		private CbGeneric<string, FileBoxButtonType, bool, string> buttonClicked;

		/// <summary>
		/// Adds a handler without a lock. Delegate.Combine builds a new delegate, and
		/// CompareExchange stores it only if the field still holds the value that was read.
		/// Otherwise the loop retries with the newer value, so concurrent adds are not lost.
		/// </summary>
		public void AddButtonClicked(CbGeneric<string, FileBoxButtonType, bool, string> handler)
		{
			CbGeneric<string, FileBoxButtonType, bool, string> current = this.buttonClicked;
			CbGeneric<string, FileBoxButtonType, bool, string> previous;
			do
			{
				previous = current;
				CbGeneric<string, FileBoxButtonType, bool, string> combined = (CbGeneric<string, FileBoxButtonType, bool, string>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref this.buttonClicked, combined, previous);
			} while (current != previous);
		}

		/// <summary>
		/// Same retry loop as AddButtonClicked but with Delegate.Remove; removing the last handler
		/// leaves the field null.
		/// </summary>
		public void RemoveButtonClicked(CbGeneric<string, FileBoxButtonType, bool, string> handler)
		{
			CbGeneric<string, FileBoxButtonType, bool, string> current = this.buttonClicked;
			CbGeneric<string, FileBoxButtonType, bool, string> previous;
			do
			{
				previous = current;
				CbGeneric<string, FileBoxButtonType, bool, string> remaining = (CbGeneric<string, FileBoxButtonType, bool, string>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref this.buttonClicked, remaining, previous);
			} while (current != previous);
		}
		#endregion 事件。

		#region 显示对象。
		private FileTransState transState=FileTransState.NotStart;
		/// <summary>
		/// Read only by UpdateButtons. While not started, false lets the local speaker see the
		/// offline link. True is required before the accept link reappears on a stopped item from
		/// the other side.
		/// </summary>
		internal bool isOutgoing = false;
		/// <summary>
		/// Only read in UpdateButtons, where true keeps the accept link hidden after a stop.
		/// </summary>
		private bool buttonsHidden=false;
		private string fileName;
		private string displayFileName;
		private ulong fileSize =0L;
		private string fileSizeText;
		private object fileIcon;
		private string statusText;
		private Size bodySize;
		private int progressBarTop=0;
		private List<LinkLabel> linkLabels;
		private LinkLabel openLink=null;
		private LinkLabel openFolderLink =null;
		private LinkLabel cancelLink =null;
		private LinkLabel acceptLink = null;
		private LinkLabel rejectLink=null;
		private LinkLabel offlineLink=null;
		/// <summary>
		/// Speed sampling: lastSpeedTime and lastSpeedBytes mark the start of the current
		/// one-second window, lastRedrawTime throttles repaints, and transferredBytes drives the
		/// progress bar width.
		/// </summary>
		private DateTime lastSpeedTime;
		private DateTime lastRedrawTime;
		private ulong lastSpeedBytes;
		private ulong transferredBytes;
		private string speedText;
		#endregion 显示对象。
	
		#region 方法。
		public FileChatItem(IRender render, IRenderDataProvider dataProvider, int surfaceWidth, string projectID, string speakerID, bool isMe, bool showSpeakerName, string fileName, ulong fileSize, FileTransState state)
			: base(render, dataProvider, surfaceWidth, projectID, speakerID, isMe, showSpeakerName)
		{
			this.fileName = fileName;
			this.fileSize = fileSize;
			this.fileSizeText = PublicHelper.GetSizeString(fileSize);
			this.transState = state;
			// Path.GetExtension includes the dot, for example ".txt", and returns an empty string
			// for a name without an extension.
			this.fileIcon = dataProvider.GetImageOfFileType(Path.GetExtension(fileName));
			this.linkLabels = new List<LinkLabel>();
			// Icon (7..57), name and size lines, then the progress bar and the links below it.
			this.progressBarTop = 64;
			// Fixed 300x90 box. ReComputeMainBodyOnRenderSurfaceSizeChanged returns it unchanged,
			// so the box never follows the surface width.
			this.bodySize = new Size(300, 90);
		}

		public override ChatMessageType ChatMessageType
		{
			get 
			{
				return ChatMessageType.File;
			}
		}
	
		/// <summary>
		/// Read by UpdateButtons; changing it does not refresh the links until the next
		/// UpdateButtons call.
		/// </summary>
		private bool isActive = false;
		public bool GetIsActive()
		{
			return this.isActive;
		}

		public void SetIsActive(bool value)
		{
			this.isActive = value;
		}
	
		/// <summary>
		/// Recomputes link visibility from transState, IsMe, isOutgoing, buttonsHidden and the
		/// active flag. It dereferences all six links, so they must already have been created by
		/// OnMainBodyChanged.
		/// </summary>
		private void UpdateButtons()
		{
			// Baseline: open links only when completed, cancel only while transferring. The
			// branches below only add to this.
			openLink.Visiable = transState == FileTransState.Completed;
			openFolderLink.Visiable = transState == FileTransState.Completed;
			cancelLink.Visiable = transState == FileTransState.Trasnfering;
			acceptLink.Visiable = false;
			rejectLink.Visiable = false;
			offlineLink.Visiable = false;

			// Not started: the local speaker can cancel and gets a status text, while the other
			// side gets accept and reject.
			if (transState == FileTransState.NotStart)
			{
				if (IsMe)
				{
					cancelLink.Visiable = true;
					offlineLink.Visiable = !isOutgoing;
					statusText = Localization.StringResources.TqyD7f2sA4(38);
				}
				else
				{
					acceptLink.Visiable = true;
					rejectLink.Visiable = true;
				}
			}

			// A cancelled or disrupted item from the other side that is active and outgoing reuses
			// the accept link with new text. The longer text then moves it further left in
			// OnMainBodyChanged.
			bool stopped = transState == FileTransState.Cancelled || transState == FileTransState.Disruptted;
			if (stopped && !IsMe && !buttonsHidden && GetIsActive() && isOutgoing)
			{
				acceptLink.Visiable = true;
				acceptLink.Text = Localization.StringResources.TqyD7f2sA4(54);
			}

			if (!RenderSettings.IsInitialized)
			{
				rejectLink.Visiable = false;
			}
		}
	
		/// <summary>
		/// Casts the label's Tag to FileBoxButtonType and passes the message ID so the handler can
		/// find this item.
		/// </summary>
		private void OnLinkClicked(LinkLabel label)
		{
			if (buttonClicked == null)
			{
				return;
			}
			buttonClicked.Invoke(MessageID, (FileBoxButtonType)label.Tag, IsMe, fileName);
		}
	
		/// <summary>
		/// Hover changes on a link repaint the whole item.
		/// </summary>
		private void OnLinkNeedRedraw(LinkLabel label)
		{
			SpringNeedRedraw();
		}
	
		protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
		{
			return this.bodySize;
		}
	
		/// <summary>
		/// Links are built once, on the first call where the file name has a positive measured
		/// width, so an empty name never creates them. Positions are recomputed on every call.
		/// </summary>
		protected override void OnMainBodyChanged(bool sizeChanged)
		{
			Size fileNameSize = basicRender.ComputeStringRenderSize(fileName, RenderSettings.TextFontSize);
			if (linkLabels.Count == 0 && fileNameSize.Width > 0)
			{
				// The name gets the body width minus 110 px, which is 190 px for the fixed 300 px
				// body.
				displayFileName = ChatRenderHelper.LimitText(basicRender, fileName, RenderSettings.TextPaddingSize, bodySize.Width - 110);
				openLink = new LinkLabel(basicRender, Localization.StringResources.TqyD7f2sA4(66), FileBoxButtonType.Open, RenderSettings.TextPaddingSize);
				openFolderLink = new LinkLabel(basicRender, Localization.StringResources.TqyD7f2sA4(74), FileBoxButtonType.OpenFolder, RenderSettings.TextPaddingSize);
				cancelLink = new LinkLabel(basicRender, Localization.StringResources.TqyD7f2sA4(88), FileBoxButtonType.Cancel, RenderSettings.TextPaddingSize);
				acceptLink = new LinkLabel(basicRender, Localization.StringResources.TqyD7f2sA4(96), FileBoxButtonType.Accept, RenderSettings.TextPaddingSize);
				rejectLink = new LinkLabel(basicRender, Localization.StringResources.TqyD7f2sA4(104), FileBoxButtonType.Reject, RenderSettings.TextPaddingSize);
				offlineLink = new LinkLabel(basicRender, Localization.StringResources.TqyD7f2sA4(112), FileBoxButtonType.TurnOffline, RenderSettings.TextPaddingSize);
				linkLabels.Add(openLink);
				linkLabels.Add(openFolderLink);
				linkLabels.Add(cancelLink);
				linkLabels.Add(acceptLink);
				linkLabels.Add(rejectLink);
				linkLabels.Add(offlineLink);
				// Visibility is applied before the handlers are attached, so the initial state
				// takes effect before any click or hover callback can run.
				UpdateButtons();
				foreach (LinkLabel label in linkLabels)
				{
					label.NeedRedraw += new Action<LinkLabel>(OnLinkNeedRedraw);
					label.Clicked += new Action<LinkLabel>(OnLinkClicked);
				}

				// These status texts are set only when the links are created; later changes arrive
				// through the status argument of SetTransferState.
				if (transState == FileTransState.Cancelled)
				{
					statusText = Localization.StringResources.TqyD7f2sA4(126);
				}
				if (transState == FileTransState.Disruptted)
				{
					statusText = Localization.StringResources.TqyD7f2sA4(136);
				}
			}

			// All links sit 70 px below the top, right-aligned. Open and offline share -110, and
			// open-folder and reject share -80. UpdateButtons never shows both links of a pair in
			// the same state.
			if (linkLabels.Count > 0)
			{
				openLink.Position = new Point(MainBody.X + MainBody.Width - 110, MainBody.Y + 70);
				openFolderLink.Position = new Point(MainBody.X + MainBody.Width - 80, MainBody.Y + 70);
				cancelLink.Position = new Point(MainBody.X + MainBody.Width - 40, MainBody.Y + 70);
				// Example: after the accept link is retitled, text longer than 2 characters moves
				// it to -60 instead of -40.
				int acceptOffset = acceptLink.Text.Length > 2 ? 60 : 40;
				acceptLink.Position = new Point(MainBody.X + MainBody.Width - acceptOffset, MainBody.Y + 70);
				rejectLink.Position = new Point(MainBody.X + MainBody.Width - 80, MainBody.Y + 70);
				offlineLink.Position = new Point(MainBody.X + MainBody.Width - 110, MainBody.Y + 70);
			}
		}
	
		/// <summary>
		/// Paints the outer border, inner fill, bar track, icon, name and size, then the links,
		/// then any state-specific progress and text. offsetY is added to the body's Y.
		/// </summary>
		public override void Render(ISysRender render, int offsetY)
		{
			base.Render(render, offsetY);
			Rectangle bounds = new Rectangle(MainBody.X, MainBody.Y + offsetY, MainBody.Width, MainBody.Height);
			int barWidth = bounds.Width - 2;
			// The bar is 2 px thick while transferring and 1 px otherwise.
			int barHeight = transState == FileTransState.Trasnfering ? 2 : 1;
			render.FillRectangle(RenderSettings.PanelBackColor, bounds);
			render.FillRectangle(RenderSettings.InputBackColor, new Rectangle(bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2));
			render.FillRectangle(RenderSettings.FocusBorderColor, new Rectangle(bounds.X + 1, bounds.Y + progressBarTop, barWidth, barHeight));
			render.DrawImage(fileIcon, new Rectangle(bounds.X + 13, bounds.Y + 7, 42, 50));
			render.DrawString(RenderSettings.HeaderFontColor, new Point(bounds.X + 60, bounds.Y + 12), displayFileName, RenderSettings.TextPaddingSize, 0, null);
			render.DrawString(RenderSettings.LinkColor, new Point(bounds.X + 60, bounds.Y + 12 + 20), fileSizeText, RenderSettings.TextPaddingSize, 0, null);

			foreach (LinkLabel label in linkLabels)
			{
				label.Render(render, offsetY);
			}

			if (transState == FileTransState.Trasnfering)
			{
				// Width is barWidth × transferred / fileSize. For example, 298 px with 512 of 1024
				// bytes gives 149 px; a zero file size draws the full bar.
				int progressWidth = fileSize == 0 ? barWidth : (int)((ulong)(barWidth * (long)transferredBytes) / fileSize);
				render.FillRectangle(RenderSettings.OnlineStatusColor, new Rectangle(bounds.X + 1, bounds.Y + progressBarTop, progressWidth, barHeight));
				render.DrawString(RenderSettings.SelectionColor, new Point(bounds.X + 14, bounds.Y + 70), speedText, RenderSettings.TextPaddingSize, 0, null);
			}

			// Paused draws the same bar but shows statusText instead of the speed.
			if (transState == FileTransState.Paused)
			{
				int progressWidth = fileSize == 0 ? barWidth : (int)((ulong)(barWidth * (long)transferredBytes) / fileSize);
				render.FillRectangle(RenderSettings.OnlineStatusColor, new Rectangle(bounds.X + 1, bounds.Y + progressBarTop, progressWidth, barHeight));
				render.DrawString(RenderSettings.FocusColor, new Point(bounds.X + 14, bounds.Y + 70), statusText, RenderSettings.TextPaddingSize, 0, null);
			}

			// Status text is drawn only when not started, disrupted or cancelled.
			bool showStatus = transState == FileTransState.NotStart || transState == FileTransState.Disruptted || transState == FileTransState.Cancelled;
			if (!showStatus)
			{
				return;
			}
			if (!string.IsNullOrEmpty(statusText))
			{
				render.DrawString(RenderSettings.FocusColor, new Point(bounds.X + 14, bounds.Y + 70), statusText, RenderSettings.TextPaddingSize, 0, null);
			}
		}
	
		public override void OnMouseLeave()
		{
			foreach (LinkLabel label in linkLabels)
			{
				label.SetMouseOn(false);
			}
		}
	
		/// <summary>
		/// Subtracting offsetY undoes the offset added in Render. Hover is updated on all links,
		/// hidden ones included.
		/// </summary>
		public override void OnMouseMove(int offsetY, Point mouseLocation)
		{
			Point location = new Point(mouseLocation.X, mouseLocation.Y - offsetY);
			foreach (LinkLabel label in linkLabels)
			{
				bool contains = label.Contains(location);
				label.SetMouseOn(contains);
			}
		}
	
		/// <summary>
		/// Only visible links react. The first hit wins, and true reports the click as handled.
		/// </summary>
		public override bool OnMouseDown(bool leftButton, int offsetY, Point mouseLocation)
		{
			Point location = new Point(mouseLocation.X, mouseLocation.Y - offsetY);
			foreach (LinkLabel label in linkLabels)
			{
				if (!label.Visiable)
				{
					continue;
				}
				if (label.Contains(location))
				{
					label.MouseClick();
					return true;
				}
			}
			return false;
		}
	
		/// <summary>
		/// Replaces the state and the status together. It then re-lays out the links, because the
		/// accept link text and its offset may change, and requests a repaint.
		/// </summary>
		public void SetTransferState(FileTransState state, string status)
		{
			transState = state;
			statusText = status;
			UpdateButtons();
			OnMainBodyChanged(true);
			SpringNeedRedraw();
		}
	
		/// <summary>
		/// Ignored unless the state is transferring.
		/// </summary>
		public void UpdateTransferProgress(ulong transferred)
		{
			if (transState != FileTransState.Trasnfering)
			{
				return;
			}

			// The counter went backwards, so the window restarts here; otherwise the unsigned
			// subtraction below would wrap around.
			if (transferred < lastSpeedBytes)
			{
				lastSpeedBytes = transferred;
				lastSpeedTime = DateTime.Now;
			}

			transferredBytes = transferred;
			TimeSpan sinceSpeedUpdate = DateTime.Now - lastSpeedTime;
			// Shows the bytes counted since the window began, not divided by the elapsed time. On
			// the first call lastSpeedTime is DateTime.MinValue, so speed text appears at once and
			// counts from zero.
			if (sinceSpeedUpdate.TotalSeconds >= 1.0)
			{
				speedText = PublicHelper.GetSizeString(transferredBytes - lastSpeedBytes) + Localization.StringResources.TqyD7f2sA4(148);
				lastSpeedTime = DateTime.Now;
				lastSpeedBytes = transferredBytes;
			}

			TimeSpan sinceRedraw = DateTime.Now - lastRedrawTime;
			// Limits repaints to about five per second during a transfer.
			if (sinceRedraw.TotalSeconds >= 0.2)
			{
				lastRedrawTime = DateTime.Now;
				SpringNeedRedraw();
			}
		}
	
		#endregion 方法。
	}
}
