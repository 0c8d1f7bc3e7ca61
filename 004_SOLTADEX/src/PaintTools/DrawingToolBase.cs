/*
 * Holds state shared by the drawing tools: a press records the start point and sets the button
 * flag, each move updates the end point, flags a drag and asks the panel to repaint, and release
 * clears both flags. By default a drag previews as a rectangle between the two points.
 */
using System.Drawing;
using static SOLTADEX.GlobalUtil;
using SOLTADEX;
using SOLTADEX.Paint;
using SOLTADEX.Passive;
using ESBasic.Geometry;
namespace PaintTools
{
internal abstract partial class DrawingToolBase : PaintElement
{
	protected Point startPoint;
	protected IPaintPanel paintPanel;
	protected IPage page;
	protected Point endPoint;
	/// <summary>
	/// True only after a move and until the next press or release, so a press alone previews
	/// nothing.
	/// </summary>
	protected bool isDrawing;
	/// <summary>
	/// Set on press, cleared on release; subclasses check it to tell a drag from a hover.
	/// </summary>
	protected bool isMouseDown;
	private Color lineColor;
	private Color filledColor;
	private float lineWidth;
	private bool lineDash;
	public Color LineColor
	{
		get
		{
			return this.lineColor;
		}
		set
		{
			this.lineColor = value;
		}
	}

	public Color FilledColor
	{
		get
		{
			return this.filledColor;
		}
		set
		{
			this.filledColor = value;
		}
	}

	public float LineWidth
	{
		get
		{
			return this.lineWidth;
		}
		set
		{
			this.lineWidth = value;
		}
	}

	public bool LineDash
	{
		get
		{
			return this.lineDash;
		}
		set
		{
			this.lineDash = value;
		}
	}

	public void SetPage(IPage page)
	{
		this.page = page;
	}

	public virtual void OnMouseDown(Point point)
	{
		this.isDrawing = false;
		this.startPoint = point;
		this.endPoint = point;
		this.isMouseDown = true;
	}

	public virtual void OnDraw(ISysRender render)
	{
		if (this.isDrawing)
		{
			render.DrawRectangle(this.LineColor, ESBasic.Geometry.GeometryHelper.CreateRectangle(this.startPoint, this.endPoint), this.LineWidth, this.LineDash);
		}
	}

	public virtual void OnMouseMove(Point point)
	{
		this.isDrawing = true;
		this.endPoint = point;
		this.paintPanel.Refresh();
	}

	public virtual void OnMouseUp(Point point)
	{
		this.isDrawing = false;
		this.isMouseDown = false;
	}

	protected void ResetPoints()
	{
		this.startPoint = new Point(0, 0);
		this.endPoint = new Point(0, 0);
	}
}
}
