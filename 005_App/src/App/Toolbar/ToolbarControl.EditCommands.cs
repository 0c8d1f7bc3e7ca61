/*
 * Toolbar and menu handlers turn clicks into calls on Canvas2 for rotating, clipboard actions,
 * clearing, line dash and width, zoom and background images, and they also raise optional
 * parameterless callbacks. The three menu handlers share one pattern: clear the Icon of every item
 * in their menu, give the clicked item an icon loaded from an embedded resource, then pass a flag
 * or the item's Tag value to the canvas. The command handlers take (CpfObject, object), ignore
 * both arguments and forward to one method each. The public tooltip setters hand their text to
 * UiSafeInvoker.ActionOnUI, and the private update methods write the ToolTip.
 */
namespace App.Toolbar {
    using CPF;
    using CPF.Controls;
    using Menus;
    using Localization;
    using SOLTADEX.Cpf;
    using System.Runtime.CompilerServices;
    using CpfInput = CPF.Input;

    internal partial class ToolbarControl : Control {

        /// <summary>
        /// Rotate90, Rotate180 and Rotate270 differ only in the RotateAngle value they hand to
        /// RotateFirstSelectedView.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Rotate90() {
            this.Canvas2.RotateFirstSelectedView(SOLTADEX.RotateAngle.R90);
        }
        
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void Rotate180() {
            this.Canvas2.RotateFirstSelectedView(SOLTADEX.RotateAngle.R180);
        }
        
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void Rotate270() {
            this.Canvas2.RotateFirstSelectedView(SOLTADEX.RotateAngle.R270);
        }
        
        
        /// <summary>
        /// CopySelected, PasteViews, CutSelected, ClearCanvas and RemoveSelected each make one
        /// canvas call and check nothing first, so any empty-selection case is left to the canvas.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void CopySelected() {
            this.Canvas2.CopySelectedViews();
        }
        
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        
        private void PasteViews() {
            this.Canvas2.PasteCopyViews();
        }


        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void CutSelected() {
            this.Canvas2.CutSelectedViews();
        }
        
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void ClearCanvas() {
            this.Canvas2.Clear();
        }
        
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void RemoveSelected() {
            this.Canvas2.RemoveSelectedViews();
        }

        
        [MethodImpl(MethodImplOptions.NoInlining)]
        
        private void OnDashedLineSelected(object e, CpfInput.MouseButtonEventArgs s) {
            // Clearing every icon first leaves the marker on one item only; without this loop
            // earlier choices would stay marked. The typed foreach casts each item, so a
            // non-BorderedMenuItem in Items throws InvalidCastException.
            foreach (BorderedMenuItem a in this.LineDashMenu.Items) {
                a.Icon = null;
            }
            // The sender is cast directly, so this handler must only be attached to
            // BorderedMenuItem instances.
            BorderedMenuItem m = (BorderedMenuItem)e;
            m.Icon = SOLTADEX.Cpf.CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6624));
            this.SetDashEnabled(true);
        }

        
        /// <summary>
        /// Keeps ItemSlot29 and ItemSlot30 mutually exclusive: true checks ItemSlot30 and unchecks
        /// ItemSlot29, false does the reverse. The same flag then goes to the canvas.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        
        private void SetDashEnabled(bool e) {
            this.ItemSlot29.IsChecked = !e;
            this.ItemSlot30.IsChecked = e;
            this.Canvas2.SetLineDash(e);
        }

        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void OnSolidLineSelected(object e, CpfInput.MouseButtonEventArgs s) {
            foreach (BorderedMenuItem a in this.LineDashMenu.Items) {
                a.Icon = null;
            }
            BorderedMenuItem c = (BorderedMenuItem)e;
            c.Icon = SOLTADEX.Cpf.CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6624));
            // Same steps as the dashed handler, except the flag is false, so ItemSlot29 ends up
            // checked.
            this.SetDashEnabled(false);
        }

        
        /// <summary>
        /// Takes no value, unlike SetLineDash; the menu choice reaches the canvas only through
        /// SetDashEnabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void ApplyLineDashToSelected() {
            this.Canvas2.SetLineDash4SelectedViews();
        }
        
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void SetLineWidth(int e) {
            this.Canvas2.SetLineWidth(e);
        }
        
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        
        private void OnLineWidthSelected(object e, CpfInput.MouseButtonEventArgs s) {
            foreach (BorderedMenuItem l in this.LineWidthMenu.Items) {
                l.Icon = null;
            }
            BorderedMenuItem m = (BorderedMenuItem)e;
            m.Icon = SOLTADEX.Cpf.CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6624));
            // Tag must hold an integer string. For example, Tag "3" gives SetLineWidth(3).
            // int.Parse uses the current culture and throws FormatException on text such as "2.5",
            // and m.Tag.ToString() throws NullReferenceException if Tag is null.
            int width = int.Parse(m.Tag.ToString());
            this.SetLineWidth(width);
        }

        
        /// <summary>
        /// Like ApplyLineDashToSelected, this passes no width; the value comes from an earlier
        /// SetLineWidth call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void ApplyLineWidthToSelected() {
            this.Canvas2.SetLineWidth4SelectedViews();
        }
        
        
        /// <summary>
        /// Callers pass only the variable suffix; UpdateFirstToolTip adds the language-dependent
        /// prefix.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetFirstToolTip(string e) {
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI<string>(this.UpdateFirstToolTip, e);
        }

        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void UpdateFirstToolTip(string e) {
            // isAlternateLanguage chooses between two embedded prefix strings, and the argument is
            // appended unchanged, so a null e leaves only the prefix.
            this.ToolButton12.ToolTip = (this.isAlternateLanguage ?  ResourceCipher.ReadEmbeddedString(8110) : ResourceCipher.ReadEmbeddedString(8096)) + e;
        }

        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public void SetSecondToolTip(string e) {
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI<string>(this.UpdateSecondToolTip, e);
        }
        
        /// <summary>
        /// Unlike UpdateFirstToolTip this is public, so callers can also write the tooltip directly
        /// without going through ActionOnUI.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public void UpdateSecondToolTip(string e) {
            this.ToolButton13.ToolTip = (this.isAlternateLanguage ? ResourceCipher.ReadEmbeddedString(8150) : ResourceCipher.ReadEmbeddedString(8136)) + e;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void InvokeSelectionChanged() {
            // When no callback is assigned the call does nothing; the same guard appears in each
            // Invoke method.
            bool e = this.ActionCallback1 != null;
            if (!e) {
                return;
            }
            this.ActionCallback1();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void InvokeViewsChanged() {
            bool e = this.ActionCallback2 != null;
            if (!e) {
                return;
            }
            this.ActionCallback2();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void OnZoomSelected(object e, CpfInput.MouseButtonEventArgs s) {
            foreach (BorderedMenuItem a in this.ZoomMenu.Items) {
                a.Icon = null;
            }
            BorderedMenuItem m = (BorderedMenuItem)e;
            m.Icon = SOLTADEX.Cpf.CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6624));
            // Zoom items carry a decimal factor in Tag, not a percentage.
            string k;
            k = m.Tag.ToString();
            float y;
            // InvariantCulture makes "1.5" parse the same under every locale setting.
            y = float.Parse(k, System.Globalization.CultureInfo.InvariantCulture);
            SOLTADEX.Paint.PageZoomFactor c;
            // The factor is scaled to a percentage and truncated toward zero before the enum cast.
            // For example, "1.5" gives 150 and "0.333" gives 33. The cast does not check that the
            // number is a defined PageZoomFactor member.
            c = (SOLTADEX.Paint.PageZoomFactor)(int)(y * 100);
            this.Canvas2.SetScacle(c);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void InsertPictureFromMenu() {
            // A null location lets the canvas place the picked image.
            this.InsertPictureAsync(null);
        }

        
        /// <summary>
        /// SetBackImageOfSelected and ClearBackImage pass no image or view, so both rely entirely
        /// on the canvas's state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void SetBackImageOfSelected() {
            this.Canvas2.SetBackImageFirstSelectedView();
        }
        
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void ClearBackImage() {
            this.Canvas2.ClearBackImage();
        }
        
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void InvokeBackImageChanged() {
            bool e = this.ActionCallback3 != null;
            if (!e) {
                return;
            }
            this.ActionCallback3();
        }
        
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void InvokePageLoaded() {
            bool e = this.ActionCallback4 != null;
            if (!e) {
                return;
            }
            this.ActionCallback4();
        }
        
        
        /// <summary>
        /// Invokes ActionCallback2, the same delegate as InvokeViewsChanged, with the same null
        /// guard.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void InvokeViewsChangedWait() {
            bool e = this.ActionCallback2 != null;
            if (!e) {
                return;
            }
            this.ActionCallback2();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] private void InvokeRefreshRequested() {
            bool e = this.ActionCallback6 != null;
            if (!e) {
                return;
            }
            this.ActionCallback6();
        }
        
        /// <summary>
        /// HandleToolCommand1 through HandleToolCommand11 ignore both arguments; the signature only
        /// lets them be bound as command handlers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleToolCommand1(CpfObject e, object s) {
            this.SelectEllipseTool();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleToolCommand2(CpfObject e, object s) {
            this.SelectRectangleTool();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleToolCommand3(CpfObject e, object s) {
            this.SelectCurveTool();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleToolCommand4(CpfObject e, object s) {
            this.SelectTextTool();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleToolCommand5(CpfObject e, object s) {
            this.SelectPictureTool();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleToolCommand6(CpfObject e, object s) {
            this.SelectLineTool();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void HandleToolCommand7(CpfObject e, object s) {
            this.SelectElbowTool();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleToolCommand8(CpfObject e, object s) {
            this.SelectDirectionLineTool();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void HandleToolCommand9(CpfObject e, object s) {
            this.InsertPictureFromToolbar();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleToolCommand10(CpfObject e, object s) {
            this.ToggleLaserPointer();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleToolCommand11(CpfObject e, object s) {
            this.SetDefaultViewIfEditable();
        }
        
        /// <summary>
        /// Despite its name, this handler calls PickLineColor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void HandleApplyStateCommand(CpfObject e, object s) {
            this.PickLineColor();
        }
        
        /// <summary>
        /// Despite its name, this handler calls PickFillColor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void HandleReloadCommand(CpfObject e, object s) {
            this.PickFillColor();
        }
        
        /// <summary>
        /// Despite its name, this handler calls ShowFontStyleDialog.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleRefreshCommand(CpfObject e, object s) {
            this.ShowFontStyleDialog();
        }
        
        /// <summary>
        /// Setting IsOpen shows the menu; the choice itself is applied later by
        /// OnLineWidthSelected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OpenLineWidthMenu(CpfObject e, object s) {
            this.LineWidthMenu.IsOpen = true;
        }
        
        /// <summary>
        /// The choice made here is applied later by OnDashedLineSelected or OnSolidLineSelected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        private void OpenLineDashMenu(CpfObject e, object s) {
            this.LineDashMenu.IsOpen = true;
        }
        
        /// <summary>
        /// The choice made here is applied later by OnZoomSelected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OpenZoomMenu(CpfObject e, object s) {
            this.ZoomMenu.IsOpen = true;
        }
        
        /// <summary>
        /// HandleCutCommand and HandleCopyCommand route command bindings to the same methods the
        /// toolbar buttons use.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleCutCommand(CpfObject e, object s) => this.CutSelected();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleCopyCommand(CpfObject e, object s) => this.CopySelected();
    }
}
