/*
 * Sets up a toolbar's texts and wires it to a ViewCanvas that it creates over DataView. Each text
 * is read by number through ResourceCipher.ReadEmbeddedString, from one of two number sets picked
 * by a flag. OnInitialized does the setup in order: it loads the default texts, creates Canvas2,
 * and subscribes to its two context-menu events so they open one of the control's menus. The
 * remaining private methods are one-line commands that forward to Canvas2. They pick the drawing
 * tool, sort or reorder selected views, or toggle the laser pointer.
 */
using CPF.Controls;
using SOLTADEX.Paint;
using Localization;
using System.Drawing;

namespace App.Toolbar
{
    partial class ToolbarControl
    {
        /// <summary>
        /// Stores e in isAlternateLanguage, then sets every header and tooltip from the number set
        /// matching e: true uses the 6934–7862 numbers for headers and 7346–7802 for tooltips,
        /// false uses 6290–6922 and 7882–8074. Both branches assign the same 40 properties (11
        /// ItemSlots, 7 ContextMenuItems, 17 ToolButtons and ItemSlot26–30 minus 29–30 counted
        /// above), so each call fully replaces the texts left by an earlier call in either
        /// language.
        /// </summary>
        public void ApplyLocalization(bool e)
        {
            // The flag is saved before any text is set, so it reflects e even if a later read
            // throws.
            isAlternateLanguage = e;
            if (isAlternateLanguage)
            {
                ItemSlot1.Header = ResourceCipher.ReadEmbeddedString(6934);
                ItemSlot2.Header = ResourceCipher.ReadEmbeddedString(6944);
                ItemSlot3.Header = ResourceCipher.ReadEmbeddedString(6956);
                ItemSlot4.Header = ResourceCipher.ReadEmbeddedString(6970);
                ItemSlot5.Header = ResourceCipher.ReadEmbeddedString(6986);
                ItemSlot7.Header = ResourceCipher.ReadEmbeddedString(7002);
                ItemSlot6.Header = ResourceCipher.ReadEmbeddedString(7028);
                ItemSlot8.Header = ResourceCipher.ReadEmbeddedString(7048);
                ItemSlot9.Header = ResourceCipher.ReadEmbeddedString(7068);
                ItemSlot10.Header = ResourceCipher.ReadEmbeddedString(7094);
                ItemSlot14.Header = ResourceCipher.ReadEmbeddedString(7110);
                ContextMenuItem08.Header = ResourceCipher.ReadEmbeddedString(7152);
                // Uses the same number as ItemSlot3 (6956), so these two always show identical
                // text in this language; the default branch pairs them the same way with 6338.
                ContextMenuItem09.Header = ResourceCipher.ReadEmbeddedString(6956);
                ContextMenuItem07.Header = ResourceCipher.ReadEmbeddedString(7200);
                ContextMenuItem10.Header = ResourceCipher.ReadEmbeddedString(7228);
                ContextMenuItem11.Header = ResourceCipher.ReadEmbeddedString(7252);
                ContextMenuItem05.Header = ResourceCipher.ReadEmbeddedString(7284);
                ContextMenuItem06.Header = ResourceCipher.ReadEmbeddedString(7304);
                ToolButton1.ToolTip = ResourceCipher.ReadEmbeddedString(7346);
                ToolButton2.ToolTip = ResourceCipher.ReadEmbeddedString(7358);
                ToolButton3.ToolTip = ResourceCipher.ReadEmbeddedString(7372);
                ToolButton4.ToolTip = ResourceCipher.ReadEmbeddedString(7400);
                ToolButton5.ToolTip = ResourceCipher.ReadEmbeddedString(7422);
                ToolButton6.ToolTip = ResourceCipher.ReadEmbeddedString(7440);
                ToolButton7.ToolTip = ResourceCipher.ReadEmbeddedString(7460);
                ToolButton8.ToolTip = ResourceCipher.ReadEmbeddedString(7472);
                // Shares 7200 with ContextMenuItem07, so this tooltip matches that menu header;
                // the default branch pairs them again via 6866.
                ToolButton9.ToolTip = ResourceCipher.ReadEmbeddedString(7200);
                ToolButton10.ToolTip = ResourceCipher.ReadEmbeddedString(7486);
                ToolButton11.ToolTip = ResourceCipher.ReadEmbeddedString(7516);
                ToolButton12.ToolTip = ResourceCipher.ReadEmbeddedString(7546);
                ToolButton13.ToolTip = ResourceCipher.ReadEmbeddedString(7580);
                ToolButton14.ToolTip = ResourceCipher.ReadEmbeddedString(7632);
                ToolButton15.ToolTip = ResourceCipher.ReadEmbeddedString(7684);
                ToolButton16.ToolTip = ResourceCipher.ReadEmbeddedString(7708);
                ItemSlot29.Header = ResourceCipher.ReadEmbeddedString(7752);
                ItemSlot30.Header = ResourceCipher.ReadEmbeddedString(7776);
                ToolButton17.ToolTip = ResourceCipher.ReadEmbeddedString(7802);
                ItemSlot26.Header = ResourceCipher.ReadEmbeddedString(7826);
                ItemSlot27.Header = ResourceCipher.ReadEmbeddedString(7846);
                ItemSlot28.Header = ResourceCipher.ReadEmbeddedString(7862);
            }
            else
            {
                // Default texts, applied when e is false, including the first call from
                // OnInitialized.
                ItemSlot1.Header = ResourceCipher.ReadEmbeddedString(6290);
                ItemSlot2.Header = ResourceCipher.ReadEmbeddedString(6314);
                ItemSlot3.Header = ResourceCipher.ReadEmbeddedString(6338);
                ItemSlot4.Header = ResourceCipher.ReadEmbeddedString(6380);
                ItemSlot5.Header = ResourceCipher.ReadEmbeddedString(6388);
                ItemSlot7.Header = ResourceCipher.ReadEmbeddedString(6452);
                ItemSlot6.Header = ResourceCipher.ReadEmbeddedString(6420);
                ItemSlot8.Header = ResourceCipher.ReadEmbeddedString(6484);
                ItemSlot9.Header = ResourceCipher.ReadEmbeddedString(6516);
                ItemSlot10.Header = ResourceCipher.ReadEmbeddedString(6570);
                // Reuses ItemSlot3's number 6338, keeping the pairing from the alternate branch.
                ContextMenuItem09.Header = ResourceCipher.ReadEmbeddedString(6338);
                ItemSlot14.Header = ResourceCipher.ReadEmbeddedString(6606);
                ContextMenuItem08.Header = ResourceCipher.ReadEmbeddedString(6878);
                ContextMenuItem07.Header = ResourceCipher.ReadEmbeddedString(6866);
                ContextMenuItem10.Header = ResourceCipher.ReadEmbeddedString(6890);
                ContextMenuItem11.Header = ResourceCipher.ReadEmbeddedString(6922);
                ContextMenuItem05.Header = ResourceCipher.ReadEmbeddedString(6802);
                ContextMenuItem06.Header = ResourceCipher.ReadEmbeddedString(6834);
                ToolButton1.ToolTip = ResourceCipher.ReadEmbeddedString(7882);
                ToolButton2.ToolTip = ResourceCipher.ReadEmbeddedString(7890);
                ToolButton3.ToolTip = ResourceCipher.ReadEmbeddedString(7898);
                ToolButton4.ToolTip = ResourceCipher.ReadEmbeddedString(7908);
                ToolButton5.ToolTip = ResourceCipher.ReadEmbeddedString(7916);
                ToolButton6.ToolTip = ResourceCipher.ReadEmbeddedString(7924);
                ToolButton7.ToolTip = ResourceCipher.ReadEmbeddedString(7934);
                ToolButton8.ToolTip = ResourceCipher.ReadEmbeddedString(7944);
                // Reuses ContextMenuItem07's number 6866, matching the alternate branch's 7200
                // pairing.
                ToolButton9.ToolTip = ResourceCipher.ReadEmbeddedString(6866);
                ToolButton10.ToolTip = ResourceCipher.ReadEmbeddedString(7956);
                ToolButton11.ToolTip = ResourceCipher.ReadEmbeddedString(7966);
                ToolButton12.ToolTip = ResourceCipher.ReadEmbeddedString(7974);
                ToolButton13.ToolTip = ResourceCipher.ReadEmbeddedString(7990);
                ToolButton14.ToolTip = ResourceCipher.ReadEmbeddedString(8008);
                ToolButton15.ToolTip = ResourceCipher.ReadEmbeddedString(8050);
                ToolButton16.ToolTip = ResourceCipher.ReadEmbeddedString(8062);
                ItemSlot29.Header = ResourceCipher.ReadEmbeddedString(6662);
                ItemSlot30.Header = ResourceCipher.ReadEmbeddedString(6670);
                ToolButton17.ToolTip = ResourceCipher.ReadEmbeddedString(8074);
                ItemSlot26.Header = ResourceCipher.ReadEmbeddedString(6618);
                ItemSlot27.Header = ResourceCipher.ReadEmbeddedString(6644);
                ItemSlot28.Header = ResourceCipher.ReadEmbeddedString(6656);
            }
        }
        /// <summary>
        /// Returns the control's ContextMenu property, the same menu OnBlankContextMenuRequested
        /// opens, so callers can add to or inspect it.
        /// </summary>
        public ContextMenu BlankContextMenu()
        {
            return ContextMenu;
        }
        /// <summary>
        /// Returns Canvas2 as it stands; the instance wired to this control's menus is the one
        /// created in OnInitialized.
        /// </summary>
        public ViewCanvas Canvas()
        {
            return Canvas2;
        }
        /// <summary>
        /// Order matters: the base runs first, the default texts are applied, and only then is
        /// Canvas2 created and subscribed. Any earlier call to the tool methods below would reach
        /// Canvas2 before this assignment.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Passing false loads the default number set; ApplyLocalization(true) can be called
            // later to switch.
            ApplyLocalization(false);
            // The canvas is built over DataView, and the two subscriptions that follow route its
            // right-click requests back to this control's menus.
            Canvas2 = new ViewCanvas(DataView);
            Canvas2.CallBlankContextMenu += OnBlankContextMenuRequested;
            Canvas2.CallViewContextMenu += OnViewContextMenuRequested;
        }
        /// <summary>
        /// Ignores both the point and the view it receives. It only opens ViewContextMenu, leaving
        /// placement to the menu itself.
        /// </summary>
        private void OnViewContextMenuRequested(Point e,IView s)
        {
            ViewContextMenu.IsOpen = true;
        }
        /// <summary>
        /// Opens the control's own ContextMenu, the one BlankContextMenu returns, not ViewContextMenu
        /// used for shapes.
        /// </summary>
        private void OnBlankContextMenuRequested(Point e)
        {
            ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// This and the other Select methods only change the canvas's current view type; what gets
        /// drawn next is decided by Canvas2.
        /// </summary>
        private void SelectEllipseTool()
        {
            Canvas2.SetCurrentViewType(ViewType.Ellipse);

        }
        private void SelectTextTool()
        {
            Canvas2.SetCurrentViewType(ViewType.Text);
        }
        private void SelectPictureTool()
        {
            Canvas2.SetCurrentViewType(ViewType.Picture);
        }


        private void SelectRectangleTool()
        {
            Canvas2.SetCurrentViewType(ViewType.Rectangle);
        }

        private void SelectCurveTool()
        {
            Canvas2.SetCurrentViewType(ViewType.Curve);
        }

        private void SelectElbowTool()
        {
            Canvas2.SetCurrentViewType(ViewType.Elbow);
        }


        private void SelectLineTool()
        {
            Canvas2.SetCurrentViewType(ViewType.Line);
        }

        /// <summary>
        /// Sets ViewType.Curve, the same type SelectCurveTool sets.
        /// </summary>
        private void SetViewType8()
        {
            Canvas2.SetCurrentViewType(ViewType.Curve);
        }
        /// <summary>
        /// Inserts a picked image where the canvas places it (InsertPictureAsync with no location).
        /// </summary>
        private void InsertPictureFromToolbar()
        {
            InsertPictureAsync(null);
        }

        /// <summary>
        /// Switches to ViewType.DirectionLine through the same SetCurrentViewType call as the other
        /// tools.
        /// </summary>
        private void SelectDirectionLineTool()
        {
            Canvas2.SetCurrentViewType(ViewType.DirectionLine);
        }


        /// <summary>
        /// Horizontal and vertical sorting are delegated entirely to Canvas2.SortH and SortV; this
        /// control keeps no layout state.
        /// </summary>
        private void SortViewsHorizontally()
        {
            Canvas2.SortH();

        }

        private void SortViewsVertically()
        {
            Canvas2.SortV();
        }

        /// <summary>
        /// Each call flips the canvas's laser pointer state, so two calls return it to where it
        /// began.
        /// </summary>
        private void ToggleLaserPointer()
        {
            Canvas2.ChangeLaserPointerState();
        }
               

        /// <summary>
        /// Switches the canvas back to ViewType.Operation unless it is read-only.
        /// </summary>
        private void SetDefaultViewIfEditable()
        {
            // On a read-only canvas the current view type is left as it is and nothing changes.
            if (Canvas2.ReadOnly)
            {
                return;
            }
            Canvas2.SetCurrentViewType(ViewType.Operation);
        }
       

      /// <summary>
      /// Moves the selected views to the top of the canvas order; SendSelectedViewsToBottom moves
      /// them to the bottom.
      /// </summary>
      private void BringSelectedViewsToTop()
        {
            Canvas2.TopMostSelectedViews();
        }
      

       private void SendSelectedViewsToBottom()
        {
            Canvas2.BottomMostSelectedViews();
        }


        /// <summary>
        /// Raise and Lower move the selection by one step through TopStepSelectedViews and
        /// BottomStepSelectedViews, as opposed to the all-the-way moves above.
        /// </summary>
        private void RaiseSelectedViewsOneStep()
        {
            Canvas2.TopStepSelectedViews();
        }


        private void LowerSelectedViewsOneStep()
        {
            Canvas2.BottomStepSelectedViews();
        }
    }
}
