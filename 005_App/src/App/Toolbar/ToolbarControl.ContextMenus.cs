/*
 * Builds the toolbar's four context menus: a seven-entry view menu with two nested submenus, a
 * line-width menu, a line-dash menu and a zoom menu. Every leaf entry goes through the local Bind
 * helper, which attaches its click handler under one shared command key. Some entries also pass
 * through WithBorder for a border thickness. Each finished menu is stored on the control, and
 * InitializeContextMenu runs last, after all four are assigned.
 */
using System;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using CPF;
using CPF.Effects;
using CPF.Design;
using SOLTADEX.Cpf;
using Menus;
using Localization;


namespace App.Toolbar
{
	partial class ToolbarControl : Control
	{
		
		
			#pragma warning disable 0108, 0649, 0169, 8618
			#nullable disable warnings
			#pragma warning disable CS8618,CS8602,CS8625
				/// <summary>
				/// Builds the four context menus and stores them in ViewContextMenu, LineWidthMenu,
				/// LineDashMenu and ZoomMenu, keeping each menu entry in an ItemSlot field as
				/// well. The ItemSlot fields and menu fields are written only here, so other code
				/// sees them unset until this runs.
				/// </summary>
				void BuildContextMenus()
				{
					// Registers the handler in the item's Commands under the key from
					// ResourceCipher.ReadEmbeddedString(360), the same key for every entry. It
					// returns the same item so it can be used inline inside array initializers and
					// field assignments.
					BorderedMenuItem Bind(BorderedMenuItem item, Action<CpfObject, object> handler)
					{
						item.Commands.Add(ResourceCipher.ReadEmbeddedString(360), handler);
						return item;
					}

					// Converts the embedded string 6346 to a Thickness through an explicit cast
					// and applies it as the item's border. It returns the item so calls can be
					// nested, as in Bind(WithBorder(...)).
					BorderedMenuItem WithBorder(BorderedMenuItem item)
					{
						item.SetBorderThickness((Thickness)ResourceCipher.ReadEmbeddedString(6346));
						return item;
					}

					// Alias for this; the ItemSlot and menu assignments below all go through it.
					var l_21 = this;
					ContextMenu contextMenu28;
					contextMenu28 = new ContextMenu();
					var l_24 = contextMenu28;
					// Fixed at seven slots; indices 0 through 6 are each filled below, in the
					// order the entries appear in the menu.
					var items_24 = new UIElement[7];
					items_24[0] = l_21.ItemSlot1 = Bind(new BorderedMenuItem{Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6274)),Header=ResourceCipher.ReadEmbeddedString(6290)}, new Action<CpfObject, object>(HandleCutCommand));
					items_24[1] = l_21.ItemSlot2 = Bind(new BorderedMenuItem{Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6298)),Header=ResourceCipher.ReadEmbeddedString(6314)}, new Action<CpfObject, object>(HandleCopyCommand));
					items_24[2] = l_21.ItemSlot3 = Bind(new BorderedMenuItem{Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6322)),Header=ResourceCipher.ReadEmbeddedString(6338)}, new Action<CpfObject, object>(HandlePasteClick));
					// Unlike the first three entries, this one is built in separate steps: border
					// first, then icon and header, then the handler bound to HandleRemoveClick.
					var saveItem = WithBorder(new BorderedMenuItem());
					saveItem.Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6364));
					saveItem.Header = ResourceCipher.ReadEmbeddedString(6380);
					items_24[3] = l_21.ItemSlot4 = Bind(saveItem, new Action<CpfObject, object>(HandleRemoveClick));
					// Parent of a four-entry submenu. It is never passed to Bind, so only its
					// children carry handlers.
					var historyItem = new BorderedMenuItem{Header=ResourceCipher.ReadEmbeddedString(6388)};
					historyItem.Items = new UIElement[]{
						l_21.ItemSlot6 = Bind(WithBorder(new BorderedMenuItem{Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6400)),Header=ResourceCipher.ReadEmbeddedString(6420)}), new Action<CpfObject, object>(HandleBringToTopClick)),
						l_21.ItemSlot7 = Bind(WithBorder(new BorderedMenuItem{Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6432)),Header=ResourceCipher.ReadEmbeddedString(6452)}), new Action<CpfObject, object>(HandleSendToBottomClick)),
						l_21.ItemSlot8 = Bind(WithBorder(new BorderedMenuItem{Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6464)),Header=ResourceCipher.ReadEmbeddedString(6484)}), new Action<CpfObject, object>(HandleRaiseOneStepClick)),
						l_21.ItemSlot9 = Bind(WithBorder(new BorderedMenuItem{Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6496)),Header=ResourceCipher.ReadEmbeddedString(6516)}), new Action<CpfObject, object>(HandleLowerOneStepClick))
					};
					// ItemSlot5 holds the submenu parent, while ItemSlot6 to ItemSlot9 hold its
					// children.
					items_24[4] = l_21.ItemSlot5 = historyItem;
					// Besides its header, this parent gets a Name and PresenterFor set to this
					// control. Its three rotate children have headers but no icons.
					var pageItem = new BorderedMenuItem{Name=ResourceCipher.ReadEmbeddedString(6528),PresenterFor = this,Header=ResourceCipher.ReadEmbeddedString(6570)};
					pageItem.Items = new UIElement[]{
						l_21.ItemSlot11 = Bind(WithBorder(new BorderedMenuItem{Header=ResourceCipher.ReadEmbeddedString(6578)}), new Action<CpfObject, object>(HandleRotate90Click)),
						l_21.ItemSlot12 = Bind(WithBorder(new BorderedMenuItem{Header=ResourceCipher.ReadEmbeddedString(6586)}), new Action<CpfObject, object>(HandleRotate180Click)),
						l_21.ItemSlot13 = Bind(WithBorder(new BorderedMenuItem{Header=ResourceCipher.ReadEmbeddedString(6596)}), new Action<CpfObject, object>(HandleRotate270Click))
					};
					items_24[5] = l_21.ItemSlot10 = pageItem;
					// Bound to HandleCopyClick, a different handler from the HandleCopyCommand
					// entry at index 0.
					items_24[6] = l_21.ItemSlot14 = Bind(new BorderedMenuItem{Header=ResourceCipher.ReadEmbeddedString(6606)}, new Action<CpfObject, object>(HandleCopyClick));
					l_24.Items = items_24;
					l_21.ViewContextMenu = contextMenu28;
					ContextMenu contextMenu16;
					// This menu and the two below it are all fixed at a width of 90. The view menu
					// sets no width.
					contextMenu16 = new ContextMenu {Width = 90f};
					var l_20 = contextMenu16;
					// Each width entry carries a Tag string alongside its header. The middle entry
					// also has an icon from asset key 6624, the same key used by the solid-line
					// entry and the last zoom entry.
					var items_20 = new UIElement[]{
						l_21.ItemSlot26 = Bind(new BorderedMenuItem{Header=ResourceCipher.ReadEmbeddedString(6618),Tag=ResourceCipher.ReadEmbeddedString(3166)}, new Action<CpfObject, object>(HandleFirstLineWidthClick)),
						l_21.ItemSlot27 = Bind(new BorderedMenuItem{Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6624)),Header=ResourceCipher.ReadEmbeddedString(6644),Tag=ResourceCipher.ReadEmbeddedString(6650)}, new Action<CpfObject, object>(HandleSecondLineWidthClick)),
						l_21.ItemSlot28 = Bind(new BorderedMenuItem{Header=ResourceCipher.ReadEmbeddedString(6656),Tag=ResourceCipher.ReadEmbeddedString(3172)}, new Action<CpfObject, object>(HandleThirdLineWidthClick))
					};
					// The array is assigned as a whole, the same way as items_24.
					l_20.Items = items_20;
					l_21.LineWidthMenu = contextMenu16;
					ContextMenu contextMenu34;
					contextMenu34 = new ContextMenu {Width = 90f};
					var l_22 = contextMenu34;
					// The dash menu has two entries: solid, with the shared icon, and dashed, with
					// no icon.
					var items_22 = new UIElement[]{
						l_21.ItemSlot29 = Bind(new BorderedMenuItem{Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6624)),Header=ResourceCipher.ReadEmbeddedString(6662)}, new Action<CpfObject, object>(HandleSolidLineClick)),
						l_21.ItemSlot30 = Bind(new BorderedMenuItem{Header=ResourceCipher.ReadEmbeddedString(6670)}, new Action<CpfObject, object>(HandleDashedLineClick))
					};
					l_22.Items = items_22;
					l_21.LineDashMenu = contextMenu34;
					ContextMenu contextMenu40;
					contextMenu40 = new ContextMenu {Width = 90f};
					var l_26 = contextMenu40;
					// These entries are not stored in fields, so this menu can be reached only
					// through ZoomMenu.
					var items_26 = new UIElement[]{
						Bind(new BorderedMenuItem{Header=ResourceCipher.ReadEmbeddedString(6678),Tag=ResourceCipher.ReadEmbeddedString(6688)}, new Action<CpfObject, object>(HandleFirstZoomClick)),
						Bind(new BorderedMenuItem{Header=ResourceCipher.ReadEmbeddedString(6700),Tag=ResourceCipher.ReadEmbeddedString(6710)}, new Action<CpfObject, object>(HandleSecondZoomClick)),
						Bind(new BorderedMenuItem{Header=ResourceCipher.ReadEmbeddedString(6720),Tag=ResourceCipher.ReadEmbeddedString(6730)}, new Action<CpfObject, object>(HandleThirdZoomClick)),
						Bind(new BorderedMenuItem{Header=ResourceCipher.ReadEmbeddedString(140),Tag=ResourceCipher.ReadEmbeddedString(3166),Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6624))}, new Action<CpfObject, object>(HandleFourthZoomClick))
					};
					// Four zoom entries with Tag values. The fourth reuses Tag key 3166, the same
					// one as the first line-width entry.
					l_26.Items = items_26;
					l_21.ZoomMenu = contextMenu40;
					// Called only after ViewContextMenu, LineWidthMenu, LineDashMenu and ZoomMenu
					// have all been assigned.
					InitializeContextMenu();
				}
				#pragma warning restore CS8618,CS8602,CS8625
				#nullable restore
				#pragma warning restore 0108, 0649, 0169, 8618
	}

	
}
