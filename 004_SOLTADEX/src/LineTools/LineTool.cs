/*
 * Turns a mouse drag into a line view: a preview line follows the drag while the button is held,
 * and release adds a line with the tool's colour, width, dash and arrow style to the page.
 */
using System;
using System.Drawing;
using static SOLTADEX.GlobalUtil;
using SOLTADEX;
using SOLTADEX.Paint;
using SOLTADEX.Passive;
using ESBasic.Geometry;
using PaintTools;
namespace LineTools
{
	internal partial class LineTool : DrawingToolBase
	{
		#pragma warning disable CS0649
		private LineArrowStyle arrowStyle;
		#pragma warning restore
		public override void OnMouseUp(Point point)
		{
			base.OnMouseUp(point);
			// Manhattan distance; a drag from (0,0) to (4,5) gives 9 and is dropped.
			int distance = Math.Abs(this.startPoint.X - point.X) + Math.Abs(this.startPoint.Y - point.Y);
			if (distance < 10)
			{
				return;
			}
			LineView lineView = new LineView(this.startPoint, point, this.arrowStyle);
			lineView.LineColor = this.LineColor;
			lineView.LineWidth = this.LineWidth;
			lineView.LineDash = this.LineDash;
			this.page.NewView(lineView);
			this.paintPanel.Refresh();
			this.ResetPoints();
		}

		public override void OnDraw(ISysRender render)
		{
			if (this.isMouseDown)
			{
				render.DrawLine(this.LineColor, this.LineWidth, this.startPoint, this.endPoint, false, this.arrowStyle);
			}
		}
	}
}
