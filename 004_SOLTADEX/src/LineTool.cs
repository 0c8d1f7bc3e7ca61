/*
 * Draws a straight line with the chosen arrow style, previewing it while the button is down. On
 * release it adds a line view with the tool's colour, width and dash if the drag was long enough.
 */
using System;
using SOLTADEX.Passive;
using SOLTADEX.Paint;
using System.Drawing;
using ViewBases;

class LineTool : ToolBase
{
    private LineArrowStyle arrowStyle;

    public LineTool(IPage page, IPaintPanel paintPanel, LineArrowStyle arrowStyle) : base(page, paintPanel)
    {
        this.arrowStyle = arrowStyle;
    }

    public override void OnMouseUp(Point cursor)
    {
        base.OnMouseUp(cursor);

        //Get my distance:
        int myDistance = Math.Abs(this.startPoint.X - cursor.X) + Math.Abs(this.startPoint.Y - cursor.Y);

        // Distance is horizontal plus vertical; for example, (0,0) to (6,3) gives 9, below 10, so
        // no line is added.
        if (myDistance >= 10)
        {
            LineView line = new LineView(this.startPoint, cursor, this.arrowStyle);
            line.LineColor = this.LineColor;
            line.LineWidth = this.LineWidth;
            line.LineDash = this.LineDash;
            this.page.NewView(line);
            this.paintPanel.Refresh();
            this.ResetPoints();
        }
    }

    public override void Draw(ISysRender draw)
    {
        // The do/while(false) is just a block that break can leave, so the preview shows only
        // between press and release.
        do
        {
            if (!this.isFinished)
                break;

            draw.DrawLine(this.LineColor, this.LineWidth, this.startPoint, this.endPoint, false, this.arrowStyle);

        } while (false);
    }
}
