/*
 * Places a picture on the page: after a drag, release asks the user for an image file and adds a
 * picture view filling the rectangle spanned by the press and release points; any failure is shown
 * as a message instead of propagating.
 */
using System;
using System.Drawing;
using static SOLTADEX.GlobalUtil;
using SOLTADEX;
using SOLTADEX.Paint;
using SOLTADEX.Passive;
using ESBasic.Geometry;
namespace PictureTools
{
	internal class PictureTool : PaintTools.DrawingToolBase
	{
		public PictureTool(IPage page, IPaintPanel paintPanel) : base(page, paintPanel)
		{
		}

		public override void OnMouseUp(Point point)
		{
			base.OnMouseUp(point);
			this.paintPanel.Refresh();
			try
			{
				string fileToOpen = SOLTADEX.GlobalUtil.UiDispatcher.GetFileToOpen(this.paintPanel.ParentWindow, Resources.ResourceStringDecoder.DecodeResourceString(20730));
				// A null result adds nothing but still repaints.
				if (fileToOpen != null)
				{
					SoltadexImage image = SOLTADEX.GlobalUtil.UiDispatcher.LoadImage(fileToOpen);
					Rectangle rectangle = ESBasic.Geometry.GeometryHelper.CreateRectangle(this.startPoint, point);
					this.page.NewView(new PictureView(rectangle, image));
				}
				this.paintPanel.Refresh();
			}
			catch (Exception ex)
			{
				this.paintPanel.ShowMessageBox(Resources.ResourceStringDecoder.DecodeResourceString(20752) + ex.Message);
			}
		}
	}
}
