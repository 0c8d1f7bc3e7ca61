/*
 * Selects, moves, copies and resizes views by mouse. A press picks a mode (resize through a hot
 * point, move when the click leaves views selected, otherwise box selection), and the mode, press
 * point and movement flag are kept in fields that the move, draw and release handlers read, so
 * press must come first. Release applies the resize, moves or copies the selection, selects by
 * box, or toggles a Ctrl-clicked view.
 */
using System;
using System.Drawing;
using static SOLTADEX.GlobalUtil;
using SOLTADEX;
using SOLTADEX.Paint;
using SOLTADEX.Passive;
using ESBasic.Geometry;
using PaintTools;
namespace SelectionTools
{
	internal partial class FilledShape : DrawingToolBase
	{
		private enum SelectionMode
		{
			GroupSelect,
			Move,
			Resize
		}
		#pragma warning disable CS0169, CS0414, CS0649
		private CoordinateTransformatter coordinateTransformatter;
		private bool hasMoved;
		/// <summary>
		/// Selection state of the view under the press point before the click changed it; null when
		/// no view was hit.
		/// </summary>
		private bool? wasSelected;
		private FilledShape.SelectionMode selectionMode;
		private IResizeAction resizeAction;
		#pragma warning restore
		public override void OnMouseDown(Point point)
		{
			base.OnMouseDown(point);
			this.hasMoved = false;
			this.wasSelected = null;
			// A hot point takes priority over any view under the press point, so the press becomes
			// a resize.
			IResizeAction action = this.page.HotPointTest(point);
			if (action != null)
			{
				this.resizeAction = action;
				this.selectionMode = FilledShape.SelectionMode.Resize;
				this.paintPanel.SetCursor(SoltadexCursor.Cross);
			}
			else
			{
				IView view = this.page.HitTest(point);
				if (view != null)
				{
					this.wasSelected = new bool?(view.Selected);
				}
				this.page.ClickAt(this.paintPanel, point, this.paintPanel.IsCtrlDown(), this.coordinateTransformatter);
				this.selectionMode = ((this.page.SelectedViewList.Count <= 0) ? FilledShape.SelectionMode.GroupSelect : FilledShape.SelectionMode.Move);
				if (this.selectionMode == FilledShape.SelectionMode.Move)
				{
					this.paintPanel.SetCursor((!this.paintPanel.IsCtrlDown()) ? SoltadexCursor.NotAllowed : SoltadexCursor.Move);
				}
			}
			this.paintPanel.Refresh();
		}

		public override void OnMouseMove(Point point)
		{
			if (!this.isMouseDown)
			{
				return;
			}
			base.OnMouseMove(point);
			this.isDrawing = true;
			this.endPoint = point;
			// A move event at the press point before any real movement is ignored, so a click
			// without motion stays a click.
			if (!this.hasMoved && this.startPoint.Equals(point))
			{
				return;
			}
			this.hasMoved = true;
			if (this.selectionMode == FilledShape.SelectionMode.Resize)
			{
				this.paintPanel.SetCursor(SoltadexCursor.Cross);
			}
			else if (this.selectionMode == FilledShape.SelectionMode.Move)
			{
				this.paintPanel.SetCursor(this.paintPanel.IsCtrlDown() ? SoltadexCursor.Move : SoltadexCursor.NotAllowed);
			}
			this.paintPanel.Refresh();
		}

		public override void OnMouseUp(Point point)
		{
			if (!this.isMouseDown)
			{
				return;
			}
			base.OnMouseUp(point);
			// Without movement the press is treated as a plain click, whatever mode the press
			// chose.
			if (!this.hasMoved)
			{
				this.selectionMode = FilledShape.SelectionMode.GroupSelect;
			}
			if (this.selectionMode == FilledShape.SelectionMode.Resize)
			{
				this.page.ResizeView(this.resizeAction, point, true);
				this.paintPanel.SetCursor(SoltadexCursor.Default);
				this.resizeAction = null;
			}
			else if (this.selectionMode == FilledShape.SelectionMode.Move)
			{
				if (this.paintPanel.IsCtrlDown())
				{
					// Ctrl-drag copies: each selected view is cloned, offset by the drag (press
					// (10,10) and release (30,25) gives (20,15)), added to the page, and the
					// original is deselected.
					foreach (IView view in this.page.SelectedViewList)
					{
						IView copy = (IView)view.Clone();
						copy.Move(point.X - this.startPoint.X, point.Y - this.startPoint.Y);
						this.page.NewView(copy);
						view.Selected = false;
					}
				}
				else
				{
					this.page.MoveSlectedViews(point.X - this.startPoint.X, point.Y - this.startPoint.Y);
				}
			}
			else if (this.hasMoved)
			{
				Rectangle rectangle = ESBasic.Geometry.GeometryHelper.CreateRectangle(this.startPoint, point);
				this.page.GroupChoose(rectangle, this.paintPanel.IsCtrlDown());
			}
			else if (this.paintPanel.IsCtrlDown() && this.wasSelected.HasValue)
			{
				IView view = this.page.HitTest(point);
				view.Selected = !this.wasSelected.Value;
			}
			this.paintPanel.Refresh();
		}

		public override void OnDraw(ISysRender render)
		{
			if (!this.isDrawing)
			{
				return;
			}
			if (this.selectionMode == FilledShape.SelectionMode.Move)
			{
				foreach (IView view in this.page.SelectedViewList)
				{
					view.DrawOnMoving(render, this.startPoint, this.endPoint);
				}
				return;
			}
			if (this.selectionMode == FilledShape.SelectionMode.Resize)
			{
				this.resizeAction.Target.DrawOnResizing(this.resizeAction, render, this.endPoint);
				return;
			}
			render.DrawRectangle(this.LineColor, ESBasic.Geometry.GeometryHelper.CreateRectangle(this.startPoint, this.endPoint), this.LineWidth, this.LineDash);
		}
	}
}
