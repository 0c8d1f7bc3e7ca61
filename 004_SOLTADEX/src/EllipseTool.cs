/*
 * Builds an ellipse from the rectangle between the press point and the release point, using the
 * current line, fill and dash settings. It drops drags that are too small in either direction.
 * Draw previews the outline from startPoint to endPoint while isFinished is set.
 */
using ViewBases;

class EllipseTool : ToolBase
{
    public EllipseTool(SOLTADEX.Paint.IPage page, SOLTADEX.Paint.IPaintPanel paintPanel) : base(page, paintPanel)
    {
    }

    public override void OnMouseDown(System.Drawing.Point point)
    {
        base.OnMouseDown(point);
    }

    public override void OnMouseUp(System.Drawing.Point point)
    {
        base.OnMouseUp(point);
        System.Drawing.Rectangle rect = ESBasic.Geometry.GeometryHelper.CreateRectangle(startPoint, point);
        // A release at (30,8) after a press at (0,0) gives a height of 8, so no view is added. The
        // refresh still runs, and ResetPoints is skipped.
        if (rect.Width < 10 || rect.Height < 10)
        {
            paintPanel.Refresh();
            return;
        }
        SOLTADEX.Paint.EllipseView view = new SOLTADEX.Paint.EllipseView(rect);
        view.LineColor = LineColor;
        view.LineWidth = LineWidth;
        view.FilledColor = FilledColor;
        view.LineDash = LineDash;
        page.NewView(view);
        paintPanel.Refresh();
        ResetPoints();
    }

    public override void Draw(SOLTADEX.Passive.ISysRender render)
    {
        if (!isFinished)
        {
            return;
        }
        // The preview draws only the outline, without FilledColor.
        render.DrawEllipse(LineColor, ESBasic.Geometry.GeometryHelper.CreateRectangle(startPoint, endPoint), LineWidth, LineDash);
    }
}
