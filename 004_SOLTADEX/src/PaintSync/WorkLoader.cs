/*
 * Keeps a shared whiteboard work in step with broadcasts from other members by turning each
 * received broadcast into a call on an IWork or a WorkSpaceDevice. HandleBroadcast is the entry
 * point. Operations that arrive before Initialize has supplied a work are queued. When the
 * full-work response arrives, the queue is replayed onto the received work in arrival order and
 * then emptied, and the ResponseWorkReceived subscribers are notified. After Initialize,
 * operations go straight to ApplyOperation, which picks the contract type to deserialize by
 * comparing the broadcast type against the WBBroadcastTypes values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX.Paint;

#pragma warning disable CS1591

namespace PaintSync {
    internal class WorkLoader {
		/// <summary>
		/// Holds operations received while currentWork is still null. Each entry keeps the sender's
		/// nickname, read back through GetSourceID, along with the broadcast type and the raw
		/// buffer.
		/// </summary>
		private List<BlobFragmentResult> pendingOperations = new List<BlobFragmentResult>();
		/// <summary>
		/// The constructor replaces this default instance. ApplyOperation compares incoming type
		/// codes against its values.
		/// </summary>
		private WBBroadcastTypes broadcastTypes = new WBBroadcastTypes();
		/// <summary>
		/// A message of this type is always treated as the full-work response and never reaches
		/// ApplyOperation.
		/// </summary>
		private int responseWorkType = new int();
		/// <summary>
		/// Stays null until Initialize runs. While it is null, every non-response broadcast is
		/// queued instead of applied.
		/// </summary>
		private IWork currentWork = null;
		/// <summary>
		/// Only the laser-pointer and scroll broadcasts use this device, and both are skipped while
		/// it is null.
		/// </summary>
		private WorkSpaceDevice currentDevice = null;
		/// <summary>
		/// Raised after the queued operations have been replayed and the queue cleared. It receives
		/// the deserialized contract even when that contract's Work is null.
		/// </summary>
		public event CbGeneric<ResponseWorkContract> ResponseWorkReceived;

		/// <summary>
		/// The information type the full-work response arrives under and the board's broadcast types.
		/// </summary>
		public WorkLoader(int responseWorkType, WBBroadcastTypes broadcastTypes) {
			this.responseWorkType = responseWorkType;
			this.broadcastTypes = broadcastTypes;
		}

		public void Initialize(IWork work, WorkSpaceDevice workSpaceDevice) {
			currentWork = work;
			currentDevice = workSpaceDevice;
		}

		/// <summary>
		/// The response check runs first. A type equal to responseWorkType is therefore never
		/// interpreted as an operation, even if one of the broadcast types has the same value.
		/// </summary>
		public void HandleBroadcast(string fromNickname, int broadcastType, byte[] broadcastBuf) {
			if (broadcastType == responseWorkType) {
				ResponseWorkContract dto = PropertySerialization.Serializer.GetInstance().Deserialize<ResponseWorkContract>(broadcastBuf, 0);
				if (dto.Work != null) {
					// Replays the queue over a copy. Anything added to the list during replay is
					// not applied and is removed by the Clear that follows.
					BlobFragmentResult[] wbOperations = pendingOperations.ToArray();
					for (int i = 0; i < wbOperations.Length; i++) {
						// Queued operations are applied to the work carried in the response, not
						// to currentWork. They are applied in the order they were received.
						ApplyOperation(dto.Work, wbOperations[i].GetSourceID(), wbOperations[i].GetBroadcastType(), wbOperations[i].GetBroadcastBuffer());
					}
				}
				// Runs whether or not the response carried a work. A response with a null Work
				// therefore drops every queued operation.
				pendingOperations.Clear();
				if (ResponseWorkReceived != null) {
					ResponseWorkReceived.Invoke(dto);
				}
			} else {
				// The queue has no size limit and grows until the next full-work response clears
				// it.
				if (currentWork == null) {
					pendingOperations.Add(new BlobFragmentResult(fromNickname, null, broadcastType, broadcastBuf));
					return;
				}
				ApplyOperation(currentWork, fromNickname, broadcastType, broadcastBuf);
			}
		}

		/// <summary>
		/// The first matching branch wins, so if two broadcast types share a value, the earlier
		/// branch handles it. A type that matches no branch is ignored without error. Each branch
		/// deserializes its own contract type from offset 0 of the buffer.
		/// </summary>
		private void ApplyOperation(IWork work, string fromNickname, int broadcastType, byte[] broadcastBuf) {
			if (broadcastType == broadcastTypes.AddView) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<AddViewContract>(broadcastBuf, 0); 
				work.OnViewAdded(contract.PageID, contract.View);
			} else if (broadcastType == broadcastTypes.RemoveView) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<BasicViewContract>(broadcastBuf, 0); 
				work.OnViewRemoved(contract.PageID, contract.ViewID);
			} else if (broadcastType == broadcastTypes.ResizeView) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<ResizeViewContract>(broadcastBuf, 0); 
				work.OnViewResized(contract.PageID, contract.Action, contract.EndPt);
			} else if (broadcastType == broadcastTypes.MoveViews) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<MoveViewsContract>(broadcastBuf, 0);
				work.OnViewsMoved(contract.PageID, contract.Views, contract.DeltX, contract.DeltY);
			} else if (broadcastType == broadcastTypes.TopMost) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<ChangeLevelContract>(broadcastBuf, 0);
				work.OnViewTopMost(contract.PageID, contract.ViewID);
			} else if (broadcastType == broadcastTypes.TopMove) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<ChangeLevelContract>(broadcastBuf, 0);
				work.OnViewTopStep(contract.PageID, contract.ViewID);
			} else if (broadcastType == broadcastTypes.BottomMost) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<ChangeLevelContract>(broadcastBuf, 0);
				work.OnViewBotMost(contract.PageID, contract.ViewID);
			} else if (broadcastType == broadcastTypes.BottomMove) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<ChangeLevelContract>(broadcastBuf, 0);
				work.OnViewBotStep(contract.PageID, contract.ViewID);
			} else if (broadcastType == broadcastTypes.Rotate) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<RotateContract>(broadcastBuf, 0);
				work.OnViewRotated(contract.PageID, contract.ViewID, contract.RotateAngle);
			} else if (broadcastType == broadcastTypes.PictureViewSetAsBackImage) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<BasicViewContract>(broadcastBuf, 0);
				work.OnPictureViewSetAsBackImage(contract.PageID, contract.ViewID);
			} else if (broadcastType == broadcastTypes.ChangeLineWidth) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<ChangeLineWidthContract>(broadcastBuf, 0);
				work.OnLineWidthChanged(contract.PageID, contract.ViewID, contract.LineWidth);
			} else if (broadcastType == broadcastTypes.ChangeLineDash) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<ChangeLineDashContract>(broadcastBuf, 0);
				work.OnLineDashChanged(contract.PageID, contract.ViewID, contract.IsDash);
			} else if (broadcastType == broadcastTypes.ChangeLineColor) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<ChangeColorContract>(broadcastBuf, 0);
				work.OnLineColorChanged(contract.PageID, contract.ViewID, contract.Color);
			} else if (broadcastType == broadcastTypes.ChangeFilledColor) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<ChangeColorContract>(broadcastBuf, 0);
				work.OnFilledColorChanged(contract.PageID, contract.ViewID, contract.Color);
			} else if (broadcastType == broadcastTypes.ChangeTextFont) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<ChangeFontContract>(broadcastBuf, 0);
				work.OnTextFontChanged(contract.PageID, contract.ViewID, contract.Font);
			} else if (broadcastType == broadcastTypes.ChangeContent) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<ChangeContentContract>(broadcastBuf, 0);
				work.OnContentChanged(contract.PageID, contract.ViewID, contract.Content);
			} else if (broadcastType == broadcastTypes.AddPage) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<AddPageContract>(broadcastBuf, 0);
				work.OnPageAdded(contract.Page);
			} else if (broadcastType == broadcastTypes.RemovePage) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<RemovePageContract>(broadcastBuf, 0);
				work.OnPageRemoved(contract.PageID);
			} else if (broadcastType == broadcastTypes.ClearPage) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<ClearPageContract>(broadcastBuf, 0);
				work.OnPageCleared(contract.PageID);
			} else if (broadcastType == broadcastTypes.ClearWork) {
				// ClearWork carries no payload that is read here. The buffer is not deserialized.
				work.OnWorkCleared();
			} else if (broadcastType == broadcastTypes.TagChanged) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<TagChangedContract>(broadcastBuf, 0);
				work.OnTagChanged(contract.TagType, contract.Tag);
			} else if (broadcastType == broadcastTypes.CurrentPageIndexChanged) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<CurrentPageIndexChangedContract>(broadcastBuf, 0);
				work.OnCurrentPageIndexChanged(contract.PageIndex);
			} else if (broadcastType == broadcastTypes.LaserPointerPositionChanged) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<PositionChangedContract>(broadcastBuf, 0);
				// This uses currentDevice rather than the work parameter, so during a replay it
				// updates the current device even though the view operations go to the response's
				// work.
				if (currentDevice != null) {
					// A Closed contract sets the position to null, which removes the remote
					// pointer. Otherwise the position is wrapped in a Point?.
					currentDevice.RemoteLaserPointerPosition = contract.Closed ? null : new Point?(contract.Position);
				}
			} else if (broadcastType == broadcastTypes.ScrollPositionChanged) {
				var contract = PropertySerialization.Serializer.GetInstance().Deserialize<PositionChangedContract>(broadcastBuf, 0);
				if (currentDevice != null) {
					// The position is negated before it is applied. For example, a received
					// position of (120, 40) becomes SetScrollPosition(-120, -40).
					currentDevice.SetScrollPosition(new Point(-contract.Position.X, -contract.Position.Y));
				}
			}
		}
    }
}
