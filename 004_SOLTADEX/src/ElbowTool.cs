/*
 * Turns a drag from the stored start point to the release point into an ElbowView with the current
 * line settings, then adds it to the page and refreshes the panel. Draw renders the same
 * three-segment path, but only while isFinished is set.
 */
using ViewBases;

class ElbowTool : ToolBase
{
    public ElbowTool(SOLTADEX.Paint.IPage page, SOLTADEX.Paint.IPaintPanel paintPanel) : base(page, paintPanel)
    {
    }

    public override void OnMouseUp(System.Drawing.Point point)
    {
        base.OnMouseUp(point);
        // There is no minimum-size check, so a plain click still adds a view.
        SOLTADEX.Paint.ElbowView view = new SOLTADEX.Paint.ElbowView(startPoint, point);
        view.LineColor = LineColor;
        view.LineWidth = LineWidth;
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
        // Integer division truncates the midpoint. For a start of (10,20) and an end of (50,60),
        // middleX is 30, which gives the segments (10,20)-(30,20), (30,20)-(30,60) and
        // (30,60)-(50,60).
        int middleX = (startPoint.X + endPoint.X) / 2;
        render.DrawLine(LineColor, LineWidth, new System.Drawing.Point(middleX, startPoint.Y), startPoint, false, SOLTADEX.Passive.LineArrowStyle.None);
        render.DrawLine(LineColor, LineWidth, new System.Drawing.Point(middleX, startPoint.Y), new System.Drawing.Point(middleX, endPoint.Y), false, SOLTADEX.Passive.LineArrowStyle.None);
        render.DrawLine(LineColor, LineWidth, new System.Drawing.Point(middleX, endPoint.Y), endPoint, false, SOLTADEX.Passive.LineArrowStyle.None);
    }
}
