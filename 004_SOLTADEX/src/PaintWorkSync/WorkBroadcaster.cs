/*
 * Receives sync messages by integer type and applies them to a paint work. HandleMessage handles a
 * response message first: it deserializes a ResponseWorkContract, replays any cached messages into
 * the work it carries, clears the cache and raises the response handlers. Other messages go to
 * ApplyToWork, which deserializes the contract matching the type and calls the matching work or
 * device method. Until Attach supplies a local work, those messages are cached instead. The cache
 * and the attached work are shared state between these calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PaintWorkSync
{
    internal class WorkBroadcaster
    {
        /// <summary>
        /// Holds messages that arrived while no local work was attached, in arrival order; they are
        /// replayed only when a response message arrives, and cleared after it.
        /// </summary>
        private List<Messaging.Envelope> cachedEnvelopes = new List<Messaging.Envelope>();
        private SOLTADEX.Paint.WBBroadcastTypes broadcastTypes;
        private int responseWorkType;
        private SOLTADEX.Paint.IWork localWork;
        private SOLTADEX.Paint.WorkSpaceDevice workSpaceDevice;

        /// <summary>
        /// Multicast callback raised after each response message is processed; it is null while no
        /// handler is registered.
        /// </summary>
        private ESBasic.CbGeneric<SOLTADEX.Paint.ResponseWorkContract> responseWorkReceived;

        public void AddResponseHandler(ESBasic.CbGeneric<SOLTADEX.Paint.ResponseWorkContract> handler)
        {
            // Adds the handler without a lock: it combines with a snapshot, then publishes only if
            // the field still holds that snapshot. If another thread changed the field in between,
            // it loops and retries on the newer value. Delegate.Combine with a null snapshot
            // yields the handler itself.
            ESBasic.CbGeneric<SOLTADEX.Paint.ResponseWorkContract> current = responseWorkReceived;
            ESBasic.CbGeneric<SOLTADEX.Paint.ResponseWorkContract> original;
            do
            {
                original = current;
                ESBasic.CbGeneric<SOLTADEX.Paint.ResponseWorkContract> combined = (ESBasic.CbGeneric<SOLTADEX.Paint.ResponseWorkContract>)System.Delegate.Combine(original, handler);
                // CompareExchange returns the value it found; equality with the snapshot means the
                // swap took effect.
                current = System.Threading.Interlocked.CompareExchange(ref responseWorkReceived, combined, original);
            } while (current != original);
        }

        public void RemoveResponseHandler(ESBasic.CbGeneric<SOLTADEX.Paint.ResponseWorkContract> handler)
        {
            ESBasic.CbGeneric<SOLTADEX.Paint.ResponseWorkContract> current = responseWorkReceived;
            ESBasic.CbGeneric<SOLTADEX.Paint.ResponseWorkContract> original;
            do
            {
                original = current;
                // Delegate.Remove drops the last matching entry; if the handler was never added,
                // the list is unchanged and the loop still ends after one successful swap.
                ESBasic.CbGeneric<SOLTADEX.Paint.ResponseWorkContract> combined = (ESBasic.CbGeneric<SOLTADEX.Paint.ResponseWorkContract>)System.Delegate.Remove(original, handler);
                current = System.Threading.Interlocked.CompareExchange(ref responseWorkReceived, combined, original);
            } while (current != original);
        }

        /// <summary>
        /// Sets the targets for later messages without replaying the cache; passing a null work
        /// sends non-response messages back into the cache.
        /// </summary>
        public void Attach(SOLTADEX.Paint.IWork localWork, SOLTADEX.Paint.WorkSpaceDevice workSpaceDevice)
        {
            this.localWork = localWork;

            this.workSpaceDevice = workSpaceDevice;
        }

        /// <summary>
        /// Response messages are checked before anything else, so they are never cached or passed
        /// to ApplyToWork, even when no local work is attached.
        /// </summary>
        public void HandleMessage(string label, int messageType, byte[] data)
        {
            if (messageType == this.responseWorkType)
            {
                SOLTADEX.Paint.ResponseWorkContract response = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.ResponseWorkContract>(data, 0);
                // A response without a work still reaches the cache clear below, so messages
                // cached before it are dropped rather than applied.
                if (response.Work != null)
                {
                    // Iterates over a copy, so the list can be cleared afterwards without
                    // disturbing the loop.
                    Messaging.Envelope[] cached = this.cachedEnvelopes.ToArray();
                    for (int i = 0; i < cached.Length; i++)
                    {
                        // Cached messages go to the response's work, not to localWork, and each
                        // one is replayed through the same dispatch as a live message.
                        this.ApplyToWork(response.Work, cached[i].GetLabel(), cached[i].GetRetryCount(), cached[i].GetPayload());
                    }
                }

                // The clear happens even when the response carried no work, so a later response
                // never replays the same messages twice.
                this.cachedEnvelopes.Clear();

                // Reads the field once into a local, so a concurrent RemoveResponseHandler cannot
                // null it between the check and the call.
                ESBasic.CbGeneric<SOLTADEX.Paint.ResponseWorkContract> handler = this.responseWorkReceived;
                if (handler != null)
                {
                    handler(response);
                }
                return;
            }

            // The envelope keeps only the label, type and payload. They are later handed back to
            // ApplyToWork through the envelope's getters.
            if (this.localWork == null)
            {
                this.cachedEnvelopes.Add(new Messaging.Envelope(label, null, messageType, data));
                return;
            }

            // With a work attached, the message is applied at once and nothing is cached.
            this.ApplyToWork(this.localWork, label, messageType, data);
        }

        /// <summary>
        /// Compares messageType against the configured type numbers in a fixed order, and the first
        /// match wins. If two types share a number, the earlier branch handles it. A type matching
        /// no branch is silently ignored. Each branch deserializes its payload from offset 0 before
        /// calling the work.
        /// </summary>
        private void ApplyToWork(SOLTADEX.Paint.IWork work, string label, int messageType, byte[] data)
        {
            // Each branch deserializes the contract that belongs to its type; a payload of a
            // different shape reaches the deserializer unchanged.
            if (messageType == this.broadcastTypes.AddView)
            {
                SOLTADEX.Paint.AddViewContract addViewContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.AddViewContract>(data, 0);
                work.OnViewAdded(addViewContract.PageID, addViewContract.View);
            }
            else if (messageType == this.broadcastTypes.RemoveView)
            {
                SOLTADEX.Paint.BasicViewContract removeViewContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.BasicViewContract>(data, 0);
                work.OnViewRemoved(removeViewContract.PageID, removeViewContract.ViewID);
            }
            else if (messageType == this.broadcastTypes.MoveViews)
            {
                SOLTADEX.Paint.MoveViewsContract moveViewsContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.MoveViewsContract>(data, 0);
                work.OnViewsMoved(moveViewsContract.PageID, moveViewsContract.Views, moveViewsContract.DeltX, moveViewsContract.DeltY);
            }
            else if (messageType == this.broadcastTypes.ResizeView)
            {
                SOLTADEX.Paint.ResizeViewContract resizeViewContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.ResizeViewContract>(data, 0);
                work.OnViewResized(resizeViewContract.PageID, resizeViewContract.Action, resizeViewContract.EndPt);
            }
            else if (messageType == this.broadcastTypes.TopMost)
            {
                SOLTADEX.Paint.ChangeLevelContract topMostContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.ChangeLevelContract>(data, 0);
                work.OnViewTopMost(topMostContract.PageID, topMostContract.ViewID);
            }
            else if (messageType == this.broadcastTypes.BottomMost)
            {
                SOLTADEX.Paint.ChangeLevelContract bottomMostContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.ChangeLevelContract>(data, 0);
                work.OnViewBotMost(bottomMostContract.PageID, bottomMostContract.ViewID);
            }
            else if (messageType == this.broadcastTypes.TopMove)
            {
                SOLTADEX.Paint.ChangeLevelContract topMoveContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.ChangeLevelContract>(data, 0);
                work.OnViewTopStep(topMoveContract.PageID, topMoveContract.ViewID);
            }
            else if (messageType == this.broadcastTypes.BottomMove)
            {
                SOLTADEX.Paint.ChangeLevelContract bottomMoveContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.ChangeLevelContract>(data, 0);
                work.OnViewBotStep(bottomMoveContract.PageID, bottomMoveContract.ViewID);
            }
            else if (messageType == this.broadcastTypes.ChangeFilledColor)
            {
                SOLTADEX.Paint.ChangeColorContract filledColorContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.ChangeColorContract>(data, 0);
                work.OnFilledColorChanged(filledColorContract.PageID, filledColorContract.ViewID, filledColorContract.Color);
            }
            else if (messageType == this.broadcastTypes.ChangeLineColor)
            {
                SOLTADEX.Paint.ChangeColorContract lineColorContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.ChangeColorContract>(data, 0);
                work.OnLineColorChanged(lineColorContract.PageID, lineColorContract.ViewID, lineColorContract.Color);
            }
            else if (messageType == this.broadcastTypes.ChangeLineWidth)
            {
                SOLTADEX.Paint.ChangeLineWidthContract lineWidthContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.ChangeLineWidthContract>(data, 0);
                work.OnLineWidthChanged(lineWidthContract.PageID, lineWidthContract.ViewID, lineWidthContract.LineWidth);
            }
            else if (messageType == this.broadcastTypes.ChangeLineDash)
            {
                SOLTADEX.Paint.ChangeLineDashContract lineDashContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.ChangeLineDashContract>(data, 0);
                work.OnLineDashChanged(lineDashContract.PageID, lineDashContract.ViewID, lineDashContract.IsDash);
            }
            else if (messageType == this.broadcastTypes.AddPage)
            {
                SOLTADEX.Paint.AddPageContract addPageContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.AddPageContract>(data, 0);
                work.OnPageAdded(addPageContract.Page);
            }
            else if (messageType == this.broadcastTypes.RemovePage)
            {
                SOLTADEX.Paint.RemovePageContract removePageContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.RemovePageContract>(data, 0);
                work.OnPageRemoved(removePageContract.PageID);
            }
            else if (messageType == this.broadcastTypes.ClearPage)
            {
                SOLTADEX.Paint.ClearPageContract clearPageContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.ClearPageContract>(data, 0);
                work.OnPageCleared(clearPageContract.PageID);
            }
            else if (messageType == this.broadcastTypes.ClearWork)
            {
                // ClearWork carries no contract, so its payload is not read at all.
                work.OnWorkCleared();
            }
            else if (messageType == this.broadcastTypes.ChangeTextFont)
            {
                SOLTADEX.Paint.ChangeFontContract fontContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.ChangeFontContract>(data, 0);
                work.OnTextFontChanged(fontContract.PageID, fontContract.ViewID, fontContract.Font);
            }
            else if (messageType == this.broadcastTypes.ChangeContent)
            {
                SOLTADEX.Paint.ChangeContentContract contentContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.ChangeContentContract>(data, 0);
                work.OnContentChanged(contentContract.PageID, contentContract.ViewID, contentContract.Content);
            }
            else if (messageType == this.broadcastTypes.CurrentPageIndexChanged)
            {
                SOLTADEX.Paint.CurrentPageIndexChangedContract pageIndexContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.CurrentPageIndexChangedContract>(data, 0);
                work.OnCurrentPageIndexChanged(pageIndexContract.PageIndex);
            }
            else if (messageType == this.broadcastTypes.LaserPointerPositionChanged)
            {
                SOLTADEX.Paint.PositionChangedContract laserContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.PositionChangedContract>(data, 0);
                // Laser and scroll updates go to the device rather than to the work, and are
                // dropped when no device is attached.
                if (this.workSpaceDevice != null)
                {
                    // A closed pointer becomes null, which clears the remote pointer; otherwise
                    // its position is wrapped as a nullable Point.
                    this.workSpaceDevice.RemoteLaserPointerPosition = laserContract.Closed ? null : new Point?(laserContract.Position);
                }
            }
            else if (messageType == this.broadcastTypes.ScrollPositionChanged)
            {
                SOLTADEX.Paint.PositionChangedContract scrollContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.PositionChangedContract>(data, 0);
                if (this.workSpaceDevice != null)
                {
                    // The scroll position is passed negated, so a received position of (120, 40)
                    // is set as (-120, -40).
                    this.workSpaceDevice.SetScrollPosition(new Point(-scrollContract.Position.X, -scrollContract.Position.Y));
                }
            }
            else if (messageType == this.broadcastTypes.Rotate)
            {
                SOLTADEX.Paint.RotateContract rotateContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.RotateContract>(data, 0);
                work.OnViewRotated(rotateContract.PageID, rotateContract.ViewID, rotateContract.RotateAngle);
            }
            else if (messageType == this.broadcastTypes.TagChanged)
            {
                SOLTADEX.Paint.TagChangedContract tagContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.TagChangedContract>(data, 0);
                work.OnTagChanged(tagContract.TagType, tagContract.Tag);
            }
            else if (messageType == this.broadcastTypes.PictureViewSetAsBackImage)
            {
                // This type deserializes the same BasicViewContract as RemoveView, since both need
                // only a page and a view id.
                SOLTADEX.Paint.BasicViewContract backImageContract = PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Paint.BasicViewContract>(data, 0);
                work.OnPictureViewSetAsBackImage(backImageContract.PageID, backImageContract.ViewID);
            }
        }
    }
}
