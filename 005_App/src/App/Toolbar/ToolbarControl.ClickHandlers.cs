/*
 * Toolbar and canvas-menu clicks arrive here and are passed on to this control's own actions. Most
 * handlers ignore their arguments; the line-width, line-style and zoom handlers pass the sender
 * and the cast event arguments to shared selection methods. Inserting a picture goes from a file
 * dialog, through loading and optional downscaling, to the canvas, and returns the canvas's result
 * or null. The two colour pickers open a modal picker and apply its colour only when the dialog
 * result converts to true.
 */
using System;
using System.Threading.Tasks;
using CPF;
using CPF.Controls;
using CPF.Input;
using SOLTADEX.Passive;
using Localization;
using Dialogs;
using Imaging;
using ColorPicker;

namespace App.Toolbar
{
    internal partial class ToolbarControl : CPF.Controls.Control
    {
        /// <summary>
        /// Each handler below only forwards to one action, and is named by it.
        /// </summary>
        private void HandlePasteClick(CPF.CpfObject e, object s)
        {
            // The canvas-menu paste handler further down calls the same PasteViews, so both entry
            // points act the same way.
            PasteViews();
        }

        private void HandleRemoveClick(CPF.CpfObject e, object s)
        {
            RemoveSelected();
        }

        private void HandleBringToTopClick(CPF.CpfObject e, object s)
        {
            BringSelectedViewsToTop();
        }

        private void HandleSendToBottomClick(CPF.CpfObject e, object s)
        {
            SendSelectedViewsToBottom();
        }

        private void HandleRaiseOneStepClick(CPF.CpfObject e, object s)
        {
            RaiseSelectedViewsOneStep();
        }

        private void HandleLowerOneStepClick(CPF.CpfObject e, object s)
        {
            LowerSelectedViewsOneStep();
        }

        private void HandleRotate90Click(CPF.CpfObject e, object s)
        {
            Rotate90();
        }

        private void HandleRotate180Click(CPF.CpfObject e, object s)
        {
            Rotate180();
        }

        private void HandleRotate270Click(CPF.CpfObject e, object s)
        {
            Rotate270();
        }

        private void HandleCopyClick(CPF.CpfObject e, object s)
        {
            CopySelected();
        }

        private void HandleFirstLineWidthClick(CPF.CpfObject e, object s)
        {
            // All three line-width handlers call the same method, so which width was chosen must
            // come from the sender e. The cast throws InvalidCastException if s is not
            // MouseButtonEventArgs.
            OnLineWidthSelected(e, (MouseButtonEventArgs)s);
        }

        private void HandleSecondLineWidthClick(CPF.CpfObject e, object s)
        {
            OnLineWidthSelected(e, (MouseButtonEventArgs)s);
        }

        private void HandleThirdLineWidthClick(CPF.CpfObject e, object s)
        {
            OnLineWidthSelected(e, (MouseButtonEventArgs)s);
        }

        private void HandleSolidLineClick(CPF.CpfObject e, object s)
        {
            // Solid and dashed styles use separate methods but pass arguments the same way as the
            // width handlers.
            OnSolidLineSelected(e, (MouseButtonEventArgs)s);
        }

        private void HandleDashedLineClick(CPF.CpfObject e, object s)
        {
            OnDashedLineSelected(e, (MouseButtonEventArgs)s);
        }

        private void HandleFirstZoomClick(CPF.CpfObject e, object s)
        {
            // The four zoom handlers share OnZoomSelected, which works out the zoom level from the
            // sender.
            OnZoomSelected(e, (MouseButtonEventArgs)s);
        }

        private void HandleSecondZoomClick(CPF.CpfObject e, object s)
        {
            OnZoomSelected(e, (MouseButtonEventArgs)s);
        }

        private void HandleThirdZoomClick(CPF.CpfObject e, object s)
        {
            OnZoomSelected(e, (MouseButtonEventArgs)s);
        }

        private void HandleFourthZoomClick(CPF.CpfObject e, object s)
        {
            OnZoomSelected(e, (MouseButtonEventArgs)s);
        }

        private void HandleSelectAllClick(CPF.CpfObject e, object s)
        {
            // These six handlers each call one Invoke method with no arguments, so what they do is
            // set by that method.
            InvokeBackImageChanged();
        }

        private void HandleAlignClick(CPF.CpfObject e, object s)
        {
            InvokePageLoaded();
        }

        private void HandleGroupClick(CPF.CpfObject e, object s)
        {
            InvokeViewsChangedWait();
        }

        private void HandleUngroupClick(CPF.CpfObject e, object s)
        {
            InvokeRefreshRequested();
        }

        private void HandleLockClick(CPF.CpfObject e, object s)
        {
            InvokeSelectionChanged();
        }

        private void HandleUnlockClick(CPF.CpfObject e, object s)
        {
            InvokeViewsChanged();
        }

        private void HandleInsertPictureClick(CPF.CpfObject e, object s)
        {
            InsertPictureFromMenu();
        }

        private void HandleClearBackImageClick(CPF.CpfObject e, object s)
        {
            ClearBackImage();
        }

        private void HandleCanvasMenuPasteClick(CPF.CpfObject e, object s)
        {
            PasteViews();
        }

        private void HandleClearCanvasClick(CPF.CpfObject e, object s)
        {
            ClearCanvas();
        }

        private void HandleSavePageImageClick(CPF.CpfObject e, object s)
        {
            SavePageImage();
        }

        /// <summary>
        /// Returns whatever Canvas2.InsertImage returns. It returns null when the dialog is
        /// cancelled, the first path is null, or any step throws. location is passed through
        /// unchanged, null included.
        /// </summary>
        internal async Task<string> InsertPictureAsync(System.Drawing.Point? location)
        {
            try
            {
                // The title text depends on isAlternateLanguage. Six embedded strings make up the
                // dialog's filter list.
                string dialogTitle = isAlternateLanguage ? ResourceCipher.ReadEmbeddedString(9216) : ResourceCipher.ReadEmbeddedString(9194);
                string[] fileFilters = new string[6]
                {
                    ResourceCipher.ReadEmbeddedString(9270),
                    ResourceCipher.ReadEmbeddedString(9280),
                    ResourceCipher.ReadEmbeddedString(9290),
                    ResourceCipher.ReadEmbeddedString(9300),
                    ResourceCipher.ReadEmbeddedString(9310),
                    ResourceCipher.ReadEmbeddedString(9322)
                };
                Task<string[]> pickTask = FileDialogs.PickFileAsync(GetParentWindow(), dialogTitle, fileFilters);
                // ConfigureAwait(true) resumes on the captured context, so the later canvas and
                // MessageBox calls run where they started. Reading Result afterwards does not
                // block, because the task has already completed.
                await pickTask.ConfigureAwait(true);
                // A null or empty array is treated as a cancel, and only the first selected path
                // is used.
                if (pickTask.Result == null || pickTask.Result.Length == 0)
                {
                    return null;
                }
                string selectedFile = pickTask.Result[0];
                if (selectedFile == null)
                {
                    return null;
                }
                CPF.Drawing.Image image = CPF.Drawing.Image.FromFile(selectedFile);
                // The image is shrunk only when a side is over the limit. With a limit of 2000, a
                // 3000x1500 image goes through Zoom, while a 2000x2000 image is kept as it is.
                int maxLength = MultimediaManagerFactory.GetSingleton().Advanced.MaxImageLengthInsertWhiteBoard;
                if (image.Width > maxLength || image.Height > maxLength)
                {
                    image = SOLTADEX.Cpf.PaintHelper.Zoom(image, maxLength);
                }
                // Size is read after any zoom, so it matches the image that is inserted.
                return Canvas2.InsertImage(new SoltadexImage
                {
                    Target = image,
                    Size = new System.Drawing.Size(image.Width, image.Height)
                }, location);
            }
            catch (Exception error)
            {
                // Errors are shown to the user and end in null, the same result as a cancel.
                MessageBox.Show(error.Message, default(string), default(Window));
                return null;
            }
        }

        /// <summary>
        /// As async void, this method is fire-and-forget. Callers cannot await it, and an exception
        /// raised after the await is not returned to them.
        /// </summary>
        private async void PickFillColor()
        {
            ColorPickerWindow colorPickerWindow = new ColorPickerWindow();
            Task<object> styleTask = ControlExtensions.ShowTopMostDialog(colorPickerWindow, null);
            await styleTask.ConfigureAwait(true);
            // Convert.ToBoolean(null) gives false, so a dialog closed without a result leaves the
            // fill unchanged.
            if (Convert.ToBoolean(styleTask.Result))
            {
                // The fill colour goes with the second tooltip. PickLineColor pairs the line
                // colour with the first tooltip instead.
                Canvas2.SetFilledColor(colorPickerWindow.SelectedColor);
                SetSecondToolTip(colorPickerWindow.SelectedColorName);
            }
        }

        /// <summary>
        /// Works like PickFillColor, with a new picker window for each call.
        /// </summary>
        private async void PickLineColor()
        {
            ColorPickerWindow colorPickerWindow = new ColorPickerWindow();
            Task<object> styleTask = ControlExtensions.ShowTopMostDialog(colorPickerWindow, null);
            await styleTask.ConfigureAwait(true);
            if (Convert.ToBoolean(styleTask.Result))
            {
                Canvas2.SetLineColor(colorPickerWindow.SelectedColor);
                SetFirstToolTip(colorPickerWindow.SelectedColorName);
            }
        }
    }
}
