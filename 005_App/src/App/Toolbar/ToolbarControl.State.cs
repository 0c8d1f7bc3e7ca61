/*
 * Keeps the toolbar's handler lists and view state. Handlers are added to or removed from two
 * delegate fields with lock-free compare-and-swap loops, the content grid's visibility drives a
 * resize, and the expanded flag also shows or hides two context menu items.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using ESBasic;
using Imaging;
using System;
using System.Threading;

namespace App.Toolbar
{
	internal partial class ToolbarControl : Control
	{
		public void RemoveExpanding(CbGeneric e)
		{
			CbGeneric current = ActionCallback5;
			CbGeneric previous;
			do
			{
				// Each pass takes a snapshot, builds a new delegate from it, and CompareExchange
				// stores that only if the field still holds the snapshot. Otherwise another thread
				// changed it, so the loop retries with the value returned.
				previous = current;
				CbGeneric updated = (CbGeneric)Delegate.Remove(previous, e);
				current = Interlocked.CompareExchange(ref ActionCallback5, updated, previous);
			}
			while (!object.ReferenceEquals(current, previous));
		}

		public void AddCollapsing(CbGeneric e)
		{
			CbGeneric current = ActionCallback6;
			CbGeneric previous;
			do
			{
				previous = current;
				// Combine returns e unchanged when previous is null, so the first subscription
				// needs no special case.
				CbGeneric updated = (CbGeneric)Delegate.Combine(previous, e);
				current = Interlocked.CompareExchange(ref ActionCallback6, updated, previous);
			}
			while (!object.ReferenceEquals(current, previous));
		}

		public void RemoveCollapsing(CbGeneric e)
		{
			CbGeneric current = ActionCallback6;
			CbGeneric previous;
			do
			{
				previous = current;
				CbGeneric updated = (CbGeneric)Delegate.Remove(previous, e);
				current = Interlocked.CompareExchange(ref ActionCallback6, updated, previous);
			}
			while (!object.ReferenceEquals(current, previous));
		}

		public bool IsGridVisible()
		{
			return ((UIElement)contentGrid).Visibility == Visibility.Visible;
		}

		public void UpdateLayout(bool value)
		{
			((UIElement)contentGrid).Visibility = ControlExtensions.ToVisibility(value);
			if (value)
			{
				// Size comes from ActualSize, truncated to int. When the grid is shown, height
				// shrinks by 30, e.g. 400x200 becomes 400x170. When hidden, the size is kept.
				this.Width = new System.Drawing.Size((int)((CPF.Drawing.Size)base.ActualSize).Width, (int)((CPF.Drawing.Size)base.ActualSize).Height - 30).Width;
				this.Height = new System.Drawing.Size((int)((CPF.Drawing.Size)base.ActualSize).Width, (int)((CPF.Drawing.Size)base.ActualSize).Height - 30).Height;
			}
			else
			{
				this.Width = new System.Drawing.Size((int)((CPF.Drawing.Size)base.ActualSize).Width, (int)((CPF.Drawing.Size)base.ActualSize).Height).Width;
				this.Height = new System.Drawing.Size((int)((CPF.Drawing.Size)base.ActualSize).Width, (int)((CPF.Drawing.Size)base.ActualSize).Height).Height;
			}
		}

		public bool GetIsExpanded()
		{
			return isExpanded;
		}

		public void SetExpanded(bool value)
		{
			// Menu items 05 and 06 are visible only while expanded.
			isExpanded = value;
			((UIElement)ContextMenuItem06).Visibility = ControlExtensions.ToVisibility(value);
			((UIElement)ContextMenuItem05).Visibility = ControlExtensions.ToVisibility(value);
		}

		public bool GetIsAlternateLanguage()
		{
			return isAlternateLanguage;
		}
	}
}
