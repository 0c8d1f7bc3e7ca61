/*
 * Records the pointer path of one drag as a curve and adds it to the page as a CurveView when the
 * mouse is released. The point list is shared by the mouse handlers and Draw: a mouse press
 * restarts it, and moves and the release extend it. Draw previews the curve once it has three or
 * more points.
 */
using System.Collections.Generic;
using ViewBases;

class CurveTool : ToolBase
{
    List<System.Drawing.Point> points = new List<System.Drawing.Point>();

    public CurveTool(SOLTADEX.Paint.IPage page, SOLTADEX.Paint.IPaintPanel paintPanel) : base(page, paintPanel)
    {
    }

    public override void OnMouseDown(System.Drawing.Point point)
    {
        base.OnMouseDown(point);
        // A drag that ended with fewer than three points is never cleared in OnMouseUp, so its
        // leftover points are discarded here.
        points.Clear();
        points.Add(point);
    }

    public override void OnMouseMove(System.Drawing.Point point)
    {
        // A point repeating the last stored one is skipped, so moves to (5,5), (5,5) and then
        // (6,5) store only two points.
        if (points.Count == 0 || !points[points.Count - 1].Equals(point))
        {
            points.Add(point);
        }
        base.OnMouseMove(point);
    }

    public override void OnMouseUp(System.Drawing.Point point)
    {
        base.OnMouseUp(point);
        if (points.Count == 0 || !points[points.Count - 1].Equals(point))
        {
            points.Add(point);
        }
        // A click without movement leaves one point, so no view is made and the list is kept until
        // the next press.
        if (points.Count < 3)
        {
            return;
        }
        SOLTADEX.Paint.CurveView view = new SOLTADEX.Paint.CurveView(points.ToArray());
        points.Clear();
        view.LineColor = LineColor;
        view.LineWidth = LineWidth;
        view.LineDash = LineDash;
        page.NewView(view);
        paintPanel.Refresh();
    }

    public override void Draw(SOLTADEX.Passive.ISysRender render)
    {
        if (points.Count >= 3)
        {
            render.DrawCurve(LineColor, points.ToArray(), LineWidth, LineDash);
        }
    }
}
