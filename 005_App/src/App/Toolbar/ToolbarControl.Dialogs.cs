/*
 * Two toolbar actions that each wait for a dialog and stop early if the user cancels. One applies
 * the chosen font and color to Canvas2's text format, rebuilds ToolButton14's tooltip, then
 * refreshes and focuses DataView. The other renders Canvas2's current page to a bitmap, writes it
 * to the chosen path and confirms. All visible text comes from embedded strings picked by
 * isAlternateLanguage.
 */
using System;
using System.Threading.Tasks;
using App.TextStyleDialogs;
using CPF.Controls;
using CPF.Drawing;
using Dialogs;
using Imaging;
using SOLTADEX.Cpf;
using SOLTADEX.Paint;
using Localization;

namespace App.Toolbar
{
    internal partial class ToolbarControl : Control
    {
        /// <summary>
        /// Being async void, this cannot be awaited by its caller, and an exception after the await
        /// is raised on the UI synchronization context.
        /// </summary>
        private async void ShowFontStyleDialog()
        {
            var styleWindow = new FontStyleWindow();
            Task<object> dialogTask = ControlExtensions.ShowTopMostDialog(styleWindow, null);
            await dialogTask.ConfigureAwait(true);
            // Convert.ToBoolean turns a null result into false, so closing the window without a
            // result counts as cancelling.
            if (!Convert.ToBoolean(dialogTask.Result))
            {
                return;
            }
            this.Canvas2.SetTextFormat(new TextFont(styleWindow.GetCurrentFont().FontFamily, styleWindow.GetCurrentFont().FontSize, styleWindow.GetCurrentColor()));
            // The format gets a language-dependent prefix, the family, the size and the color; the
            // style checks below may append one suffix.
            this.ToolButton14.ToolTip = string.Format(Localization.ResourceCipher.ReadEmbeddedString(9334),
                this.isAlternateLanguage ? Localization.ResourceCipher.ReadEmbeddedString(9380) : Localization.ResourceCipher.ReadEmbeddedString(9368),
                styleWindow.GetCurrentFont().FontFamily,
                styleWindow.GetCurrentFont().FontSize,
                styleWindow.GetCurrentColor());
            // Each check tests for equality, so a style other than these three values adds no
            // suffix.
            bool regular = styleWindow.GetCurrentFont().FontStyle == FontStyles.Regular;
            if (regular)
            {
                // The ?. call keeps this working if the tooltip is null, because concatenating a
                // null string acts like an empty one.
                this.ToolButton14.ToolTip = this.ToolButton14.ToolTip?.ToString() + (this.isAlternateLanguage ? Localization.ResourceCipher.ReadEmbeddedString(9416) : Localization.ResourceCipher.ReadEmbeddedString(9402));
            }
            bool italic = styleWindow.GetCurrentFont().FontStyle == FontStyles.Italic;
            if (italic)
            {
                this.ToolButton14.ToolTip = this.ToolButton14.ToolTip?.ToString() + (this.isAlternateLanguage ? Localization.ResourceCipher.ReadEmbeddedString(9446) : Localization.ResourceCipher.ReadEmbeddedString(9436));
            }
            bool bold = styleWindow.GetCurrentFont().FontStyle == FontStyles.Bold;
            if (bold)
            {
                this.ToolButton14.ToolTip = this.ToolButton14.ToolTip?.ToString() + (this.isAlternateLanguage ? Localization.ResourceCipher.ReadEmbeddedString(9474) : Localization.ResourceCipher.ReadEmbeddedString(9464));
            }
            // Refreshing redraws the view, and focusing hands keyboard input back to it.
            this.DataView.Refresh();
            this.DataView.Focus();
        }

        private async void SavePageImage()
        {
            // The default file name starts with the current tick count, so repeated saves suggest
            // different names.
            Task<string> saveTask = FileDialogs.SaveFileAsync(this.GetParentWindow(), Localization.ResourceCipher.ReadEmbeddedString(9488), DateTime.Now.Ticks.ToString() + Localization.ResourceCipher.ReadEmbeddedString(9502));
            // ConfigureAwait(true) resumes on the UI thread, which the page render and the
            // message box rely on.
            await saveTask.ConfigureAwait(true);
            // A null or empty path means the user cancelled, so nothing is rendered.
            if (string.IsNullOrEmpty(saveTask.Result))
            {
                return;
            }
            // The using block disposes the bitmap even if writing the file throws.
            using (Bitmap pic = PaintHelper.SavePageAsBitmap(this.Canvas2.CurrentPage))
            {
                ControlExtensions.SaveToFile(pic, saveTask.Result);
            }
            string message;
            if (this.isAlternateLanguage)
            {
                message = Localization.ResourceCipher.ReadEmbeddedString(9528);
            }
            else
            {
                message = Localization.ResourceCipher.ReadEmbeddedString(9514);
            }
            // The message appears only after SaveToFile has returned.
            MessageBox.Show(message, null, null);
        }
    }
}
