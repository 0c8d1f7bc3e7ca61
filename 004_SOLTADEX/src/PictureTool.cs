/*
 * Places a picture: after a drag it asks for a .bmp or .jpg file and adds a picture view filling
 * the rectangle between the press and release points.
 */
using SOLTADEX.Passive;
using SOLTADEX.Paint;
using System;
using System.Drawing;
using ViewBases;

class PictureTool : ToolBase
{
    public PictureTool(IPage page, IPaintPanel paintPanel) : base(page, paintPanel)
    {
    }

    public override void OnMouseUp(Point cursor)
    {
        base.OnMouseUp(cursor);
        // Refreshing before the file dialog clears the drag rectangle, because the base release
        // has reset isDirty.
        this.paintPanel.Refresh();

        try
        {
            string fileName = SOLTADEX.GlobalUtil.UiDispatcher.GetFileToOpen(this.paintPanel.ParentWindow, @"图片文件(*.bmp;*.jpg)|*.bmp;*.jpg");
            // A null file name adds nothing.
            if (fileName != null)
            {
                SoltadexImage img = SOLTADEX.GlobalUtil.UiDispatcher.LoadImage(fileName);
                Rectangle rect = ESBasic.Geometry.GeometryHelper.CreateRectangle(this.startPoint, cursor);
                this.page.NewView(new SOLTADEX.Paint.PictureView(rect, img));
            }

            this.paintPanel.Refresh();
        }
        catch (Exception er)
        {
            // Any failure in the dialog, in loading or in adding the view is shown in a message
            // box and goes no further.
            this.paintPanel.ShowMessageBox("系统错误:" + er.Message);
        }
    }
}
