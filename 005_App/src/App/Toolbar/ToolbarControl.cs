/*
 * Holds the elements of a CPF toolbar control: buttons, bordered menu items, context menus, a view
 * canvas, six callbacks and two state flags. The designer attribute names a stylesheet for it.
 * Parent-window access goes through the DataView paint panel, so DataView must be assigned before
 * GetParentWindow or SetParentWindow is called.
 */
namespace App.Toolbar {
    using System.Diagnostics.CodeAnalysis;
    using CPF;
    using CPF.Animation;
    using CPF.Controls;
    using CPF.Design;
    using CPF.Drawing;
    using CPF.Input;
    using CPF.Shapes;
    using CPF.Styling;
    using SOLTADEX.Paint;
    using Ui.Panels;
    using Menus;

    [DesignerLoadStyleAttribute("res://SOLTADEX.Cpf/Resources/Stylesheet1.css")]
    internal partial class ToolbarControl : Control {
        /// <summary>
        /// A separate field from ContentGrid below; the two differ only in case.
        /// </summary>
        CPF.Controls.Grid contentGrid;
internal Grid ContentGrid;
  /// <summary>
  /// Both window methods read or write through this panel, so they throw NullReferenceException
  /// while it is null.
  /// </summary>
  internal Ui.Panels.PaintPanel DataView;
  Button ToolButton1;
Button ToolButton2;
Button ToolButton3;
Button ToolButton4;
Button ToolButton5;
Button ToolButton6;
Button ToolButton7;
Button ToolButton8;
Button ToolButton9;
Button ToolButton10;
Button ToolButton11;
Button ToolButton12;
Button ToolButton13;
Button ToolButton14;
Button ToolButton15;
Button ToolButton16;
Button ToolButton17;
Menus.BorderedMenuItem ItemSlot1;
Menus.BorderedMenuItem ItemSlot2;
Menus.BorderedMenuItem ItemSlot3;
Menus.BorderedMenuItem ItemSlot4;
Menus.BorderedMenuItem ItemSlot5;
Menus.BorderedMenuItem ItemSlot6;
Menus.BorderedMenuItem ItemSlot7;
Menus.BorderedMenuItem ItemSlot8;
Menus.BorderedMenuItem ItemSlot9;
Menus.BorderedMenuItem ItemSlot10;
Menus.BorderedMenuItem ItemSlot11;
Menus.BorderedMenuItem ItemSlot12;
Menus.BorderedMenuItem ItemSlot13;
Menus.BorderedMenuItem ItemSlot14;
/// <summary>
/// Items 01 to 04 are internal, so other types in the assembly can reach them; items 05 to 11 stay
/// private.
/// </summary>
internal Menus.BorderedMenuItem ContextMenuItem01;
internal Menus.BorderedMenuItem ContextMenuItem02;
internal Menus.BorderedMenuItem ContextMenuItem03;
internal Menus.BorderedMenuItem ContextMenuItem04;
Menus.BorderedMenuItem ContextMenuItem05;
Menus.BorderedMenuItem ContextMenuItem06;
Menus.BorderedMenuItem ContextMenuItem07;
Menus.BorderedMenuItem ContextMenuItem08;
Menus.BorderedMenuItem ContextMenuItem09;
Menus.BorderedMenuItem ContextMenuItem10;
Menus.BorderedMenuItem ContextMenuItem11;
Menus.BorderedMenuItem ItemSlot26;
Menus.BorderedMenuItem ItemSlot27;
Menus.BorderedMenuItem ItemSlot28;
Menus.BorderedMenuItem ItemSlot29;
Menus.BorderedMenuItem ItemSlot30;
ContextMenu ViewContextMenu;
/// <summary>
/// The field shares its name with its type, which C# allows.
/// </summary>
internal ContextMenu ContextMenu;
ContextMenu LineWidthMenu;
ContextMenu LineDashMenu;
ContextMenu ZoomMenu;
        ViewCanvas Canvas2;
          /// <summary>
          /// Each callback field starts null, so a caller must check it before invoking.
          /// </summary>
          private ESBasic.CbGeneric ActionCallback1;

        private ESBasic.CbGeneric ActionCallback2;

        private ESBasic.CbGeneric ActionCallback3;

        private ESBasic.CbGeneric ActionCallback4;

        private ESBasic.CbGeneric ActionCallback5;

        private ESBasic.CbGeneric ActionCallback6;
/// <summary>
/// Both flags, this one and isAlternateLanguage, start false.
/// </summary>
bool isExpanded = false;
      

bool isAlternateLanguage = false;

        /// <summary>
        /// The explicit cast throws InvalidCastException for a non-null value of another type and
        /// passes null through.
        /// </summary>
        public Window GetParentWindow() {
            return (Window)DataView.ParentWindow;
        }

        /// <summary>
        /// Stores the argument without any check, including null.
        /// </summary>
        public void SetParentWindow(Window e) {
            DataView.ParentWindow = e;
        }

}
}
