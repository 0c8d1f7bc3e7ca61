/*
 * Builds the toolbar control's right-click menu, caches named template parts in fields, and
 * manages subscriber lists for five callback slots. InitializeContextMenu creates eleven menu
 * items, stores each in its own field, wires each to a click handler, and then assigns the
 * finished menu to the control. FindPresenters looks up two grids, a paint panel and seventeen
 * buttons by name and caches them. The Add and Remove methods update the ActionCallback delegate
 * fields without locks, so handlers can be added or removed from several threads at once.
 */
using System;
using System.Collections.Generic;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Styling;
using CPF.Animation;
using ESBasic;
using SOLTADEX.Cpf;
using Localization;

namespace App.Toolbar
{
	internal partial class ToolbarControl : CPF.Controls.Control
	{
		/// <summary>
		/// Every item registers its handler under the same command key, read with id 360, so the
		/// items differ only in header, icon and the handler they call. Items 02, 04 and 08 get no
		/// icon, and items 06 and 10 use the same icon key.
		/// </summary>
		internal void InitializeContextMenu() 
		{
			// The braces after the constructor form a plain statement block, not an object
			// initializer, so the items and borders are set on a menu that already exists, before
			// it is handed to the control.
			var contextMenu1= new ContextMenu();{
				contextMenu1.Items = new System.Collections.Generic.List<UIElement>(){
					
					(ContextMenuItem01 = new Menus.BorderedMenuItem
					{
						Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6742)), Header = ResourceCipher.ReadEmbeddedString(1388), Commands =
						{
							{ResourceCipher.ReadEmbeddedString(360), HandleSelectAllClick},
						},
					}),
					 (ContextMenuItem02 = new Menus.BorderedMenuItem
					{
						Header = ResourceCipher.ReadEmbeddedString(1400), Commands =
						{
							{ResourceCipher.ReadEmbeddedString(360), HandleAlignClick},
						},
					}),
					 (ContextMenuItem03 = new Menus.BorderedMenuItem
					{
						Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6762)), Header = ResourceCipher.ReadEmbeddedString(1412), Commands =
						{
							{ResourceCipher.ReadEmbeddedString(360), HandleGroupClick},
						},
					}),
					 (ContextMenuItem04 = new Menus.BorderedMenuItem
					{
						Header = ResourceCipher.ReadEmbeddedString(1424), Commands =
						{
							{ResourceCipher.ReadEmbeddedString(360), HandleUngroupClick},
						},
					}),
					 (ContextMenuItem05 = new Menus.BorderedMenuItem
					{
						Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6782)), Header = ResourceCipher.ReadEmbeddedString(6802), Commands =
						{
							{ResourceCipher.ReadEmbeddedString(360), HandleLockClick},
						},
					}),
					 (ContextMenuItem06 = new Menus.BorderedMenuItem
					{
						Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6814)), Header = ResourceCipher.ReadEmbeddedString(6834), Commands =
						{
							{ResourceCipher.ReadEmbeddedString(360), HandleUnlockClick},
						},
					}),
					 (ContextMenuItem07 = new Menus.BorderedMenuItem
					{
						Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6846)), Header = ResourceCipher.ReadEmbeddedString(6866), Commands =
						{
							{ResourceCipher.ReadEmbeddedString(360), HandleInsertPictureClick},
						},
					}),
					 (ContextMenuItem08 = new Menus.BorderedMenuItem
					{
						Header = ResourceCipher.ReadEmbeddedString(6878), Commands =
						{
							{ResourceCipher.ReadEmbeddedString(360), HandleClearBackImageClick},
						},
					}),
					 (ContextMenuItem09 = new Menus.BorderedMenuItem
					{
						Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6322)), Header = ResourceCipher.ReadEmbeddedString(6338), Commands =
						{
							{ResourceCipher.ReadEmbeddedString(360), HandleCanvasMenuPasteClick},
						},
					}),
					 (ContextMenuItem10 = new Menus.BorderedMenuItem
					{
						Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6814)), Header = ResourceCipher.ReadEmbeddedString(6890), Commands =
						{
							{ResourceCipher.ReadEmbeddedString(360), HandleClearCanvasClick},
						},
					}),
					 (ContextMenuItem11 = new Menus.BorderedMenuItem
					{
						Icon = CpfRenderHelper.FindAssetsBitmap(ResourceCipher.ReadEmbeddedString(6902)), Header = ResourceCipher.ReadEmbeddedString(6922), Commands =
						{
							{ResourceCipher.ReadEmbeddedString(360), HandleSavePageImageClick},
						},
					}),
				};
				// This runs after the list is built because the item fields are assigned only
				// inside the list expressions above; on a first call they would still be unset
				// before that point. The string read is converted to a Thickness by a cast, and
				// items 03 and 08 get the same value.
				ContextMenuItem03.SetBorderThickness((Thickness)ResourceCipher.ReadEmbeddedString(6346));
				ContextMenuItem08.SetBorderThickness((Thickness)ResourceCipher.ReadEmbeddedString(6346));
			};
			// Assigning the menu last means the control receives it only once all items and
			// borders are in place.
			ContextMenu=contextMenu1;
		}
		/// <summary>
		/// Each lookup overwrites its field, so calling this again replaces the cached references
		/// with whatever the names resolve to at that time. contentGrid and ContentGrid are
		/// separate fields that differ only in case and are resolved from different names.
		/// </summary>
		void FindPresenters()
		{
			contentGrid = this.FindPresenterByName<Grid>(ResourceCipher.ReadEmbeddedString(1830));
			ContentGrid = this.FindPresenterByName<Grid>(ResourceCipher.ReadEmbeddedString(6236));
			DataView = this.FindPresenterByName<Ui.Panels.PaintPanel>(ResourceCipher.ReadEmbeddedString(6248));
			ToolButton1 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(3464));
			ToolButton2 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(3578));
			ToolButton3 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(3976));
			ToolButton4 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(4098));
			ToolButton5 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(4810));
			ToolButton6 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(4912));
			ToolButton7 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(5016));
			ToolButton8 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(5118));
			ToolButton9 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(5224));
			ToolButton10 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(5330));
			ToolButton11 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(5436));
			ToolButton12 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(5540));
			ToolButton13 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(5648));
			ToolButton14 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(5756));
			ToolButton15 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(5870));
			ToolButton16 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(6000));
			ToolButton17 = this.FindPresenterByName<Button>(ResourceCipher.ReadEmbeddedString(6112));
		}
		/// <summary>
		/// This subscribes without a lock. It reads ActionCallback1, builds a combined delegate,
		/// and stores it only if the field still holds the value it read. If another thread changed
		/// the field in between, CompareExchange returns that newer value, the comparison fails,
		/// and the loop retries from a fresh read, so neither change is lost. Combining with a null
		/// field yields just e, so the first subscriber needs no special case.
		/// </summary>
		public void AddClosed(ESBasic.CbGeneric e)
		{
		    ESBasic.CbGeneric name, compareExchange, tag;
		    do {
		        name = ActionCallback1;
		        tag = (ESBasic.CbGeneric)System.Delegate.Combine(compareExchange = name, e);
		    } while (name != (compareExchange = System.Threading.Interlocked.CompareExchange(ref ActionCallback1, tag, compareExchange)));
		}
		/// <summary>
		/// This mirrors AddClosed but uses Delegate.Remove. Removing a handler that was never added
		/// leaves the list unchanged. Removing the only handler sets the field to null, so code
		/// that invokes it has to allow for null.
		/// </summary>
		public void RemoveClosed(ESBasic.CbGeneric e)
		{
		    ESBasic.CbGeneric startTime, compareExchange, value;
		    do {
		        startTime = ActionCallback1;
		        value = (ESBasic.CbGeneric)System.Delegate.Remove(compareExchange = startTime, e);
		    } while (startTime != (compareExchange = System.Threading.Interlocked.CompareExchange(ref ActionCallback1, value, compareExchange)));
		}
		/// <summary>
		/// This uses the same compare-and-swap retry as AddClosed, on ActionCallback2. Adding the
		/// same handler twice puts it in the list twice, so it runs twice per invocation.
		/// </summary>
		public void AddSelectionChanged(ESBasic.CbGeneric e)
		{
		    ESBasic.CbGeneric @event, compareExchange;
		    ESBasic.CbGeneric newValue;
		    do {
		        @event = ActionCallback2;
		        newValue = (ESBasic.CbGeneric)System.Delegate.Combine(compareExchange = @event, e);
		    } while (@event != (compareExchange = System.Threading.Interlocked.CompareExchange(ref ActionCallback2, newValue, compareExchange)));
		}
		/// <summary>
		/// Delegate.Remove takes off only the last occurrence of e, so a handler added twice must
		/// be removed twice before it stops running.
		/// </summary>
		public void RemoveSelectionChanged(ESBasic.CbGeneric e)
		{
		    ESBasic.CbGeneric time, compareExchange;
		    ESBasic.CbGeneric difference;
		    do {
		        time = ActionCallback2;
		        difference = (ESBasic.CbGeneric)System.Delegate.Remove(compareExchange = time, e);
		    } while (time != (compareExchange = System.Threading.Interlocked.CompareExchange(ref ActionCallback2, difference, compareExchange)));
		}
		/// <summary>
		/// This subscribes to ActionCallback3 with the same read, combine and swap loop, retrying
		/// whenever another thread replaced the field first.
		/// </summary>
		public void AddItemActivated(ESBasic.CbGeneric e)
		{
		    ESBasic.CbGeneric namespaceName, compareExchange, combined;
		    do {
		        namespaceName = ActionCallback3;
		        combined = (ESBasic.CbGeneric)System.Delegate.Combine(compareExchange = namespaceName, e);
		    } while (namespaceName != (compareExchange = System.Threading.Interlocked.CompareExchange(ref ActionCallback3, combined, compareExchange)));
		}
		/// <summary>
		/// This unsubscribes from ActionCallback3. If e is not in the list, Remove returns the
		/// current delegate and the swap stores it back unchanged.
		/// </summary>
		public void RemoveItemActivated(ESBasic.CbGeneric e)
		{
		    ESBasic.CbGeneric rel, compareExchange, eventValue;
		    do {
		        rel = ActionCallback3;
		        eventValue = (ESBasic.CbGeneric)System.Delegate.Remove(compareExchange = rel, e);
		    } while (rel != (compareExchange = System.Threading.Interlocked.CompareExchange(ref ActionCallback3, eventValue, compareExchange)));
		}
		/// <summary>
		/// This subscribes to ActionCallback4. Each pass builds a fresh combined delegate from the
		/// latest read, because a delegate built from an older value would drop a concurrent
		/// change.
		/// </summary>
		public void AddContextMenuOpened(ESBasic.CbGeneric e)
		{
		    ESBasic.CbGeneric address, compareExchange, tag;
		    do {
		        address = ActionCallback4;
		        tag = (ESBasic.CbGeneric)System.Delegate.Combine(compareExchange = address, e);
		    } while (address != (compareExchange = System.Threading.Interlocked.CompareExchange(ref ActionCallback4, tag, compareExchange)));
		}
		/// <summary>
		/// This unsubscribes from ActionCallback4 with the same retry loop. Once the last handler
		/// is removed, the field becomes null.
		/// </summary>
		public void RemoveContextMenuOpened(ESBasic.CbGeneric e)
		{
		    ESBasic.CbGeneric iteratorVariable0, compareExchange, source;
		    do {
		        iteratorVariable0 = ActionCallback4;
		        source = (ESBasic.CbGeneric)System.Delegate.Remove(compareExchange = iteratorVariable0, e);
		    } while (iteratorVariable0 != (compareExchange = System.Threading.Interlocked.CompareExchange(ref ActionCallback4, source, compareExchange)));
		}
		/// <summary>
		/// This subscribes to ActionCallback5 with the same lock-free retry as the other Add
		/// methods.
		/// </summary>
		public void AddRefreshRequested(ESBasic.CbGeneric e)
		{
		    ESBasic.CbGeneric properties, compareExchange, scanResult;
		    do {
		        properties = ActionCallback5;
		        scanResult = (ESBasic.CbGeneric)System.Delegate.Combine(compareExchange = properties, e);
		    } while (properties != (compareExchange = System.Threading.Interlocked.CompareExchange(ref ActionCallback5, scanResult, compareExchange)));
		}
	}
}
