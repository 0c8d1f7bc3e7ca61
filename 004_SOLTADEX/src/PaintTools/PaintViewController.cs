/*
 * Routes a paint panel's mouse and paint events to the drawing tool that matches the current
 * ViewType, and keeps shared style settings in step across all tools. Panel points pass through
 * the CoordinateTransformatter before any tool sees them. SetPage gives every tool the same page,
 * and each style setter both records its value and pushes it to the tools. In read-only mode all
 * mouse input is dropped, but painting still goes on.
 */
using System.Collections.Generic;
using System.Drawing;
using ESBasic;
using SOLTADEX.Paint;
using SOLTADEX.Passive;
using ViewBases;
using PaintViews;
using TriangleTools;
using RectangleTools;
using SquareTools;
using TextTools;
using CurveViews;

namespace PaintTools
{
	internal class PaintViewController
	{
		/// <summary>
		/// Keyed by ViewType; the constructor fills every entry it uses, so lookups by
		/// m_currentView expect that type to be present.
		/// </summary>
		private Dictionary<ViewType, ToolBase> m_views;
		private IPaintPanel m_paintPanel;
		private IPage m_page;
		private CoordinateTransformatter m_transformatter;
		/// <summary>
		/// Holds the enum's default value until SwitchView is first called; it picks the tool that
		/// gets input and paints.
		/// </summary>
		private ViewType m_currentView;
		private Color m_normalColor;
		private Color m_filledColor;
		private float m_lineWidth;
		private bool m_lineDash;
		private bool m_readOnly;

		/// <summary>
		/// Raised by SwitchView only when the type really changes.
		/// </summary>
		private event CbGeneric<ViewType> ViewSwitched;

		/// <summary>
		/// One tool for each ViewType, all on the given panel; the panel's mouse and paint events
		/// reach the current tool.
		/// </summary>
		public PaintViewController(IPaintPanel paintPanel, CoordinateTransformatter transformatter)
		{
			m_paintPanel = paintPanel;
			m_transformatter = transformatter;
			m_views = new Dictionary<ViewType, ToolBase>();
			m_views[ViewType.None] = new PlaceholderView(null, paintPanel);
			m_views[ViewType.Operation] = new SelectTool(null, paintPanel, transformatter);
			m_views[ViewType.Line] = new LineTool(null, paintPanel, LineArrowStyle.None);
			m_views[ViewType.DirectionLine] = new LineTool(null, paintPanel, LineArrowStyle.Direction);
			m_views[ViewType.BidirectionLine] = new LineTool(null, paintPanel, LineArrowStyle.Bidirection);
			m_views[ViewType.Rectangle] = new RectangleTool(null, paintPanel);
			m_views[ViewType.Ellipse] = new EllipseTool(null, paintPanel);
			m_views[ViewType.Triangle] = new TriangleTool(null, paintPanel);
			m_views[ViewType.Elbow] = new ElbowTool(null, paintPanel);
			m_views[ViewType.Text] = new TextTool(null, paintPanel, transformatter);
			m_views[ViewType.Picture] = new PictureTool(null, paintPanel);
			m_views[ViewType.Curve] = new CurveTool(null, paintPanel);
			m_views[ViewType.Square] = new SquareTool(null, paintPanel);
			m_paintPanel.MouseDown += OnPanelMouseDown;
			m_paintPanel.MouseMove2 += OnPanelMouseMove;
			m_paintPanel.MouseUp += OnPanelMouseUp;
			m_paintPanel.Paint += OnRender;
		}

		public void AddViewSwitchedHandler(CbGeneric<ViewType> handler)
		{
			ViewSwitched += handler;
		}

		public void RemoveViewSwitchedHandler(CbGeneric<ViewType> handler)
		{
			ViewSwitched -= handler;
		}

		public ViewType CurrentView()
		{
			return m_currentView;
		}

		public Color LineColor()
		{
			return m_normalColor;
		}

		public Color FilledColor()
		{
			return m_filledColor;
		}

		public float LineWidth()
		{
			return m_lineWidth;
		}

		public Color GetTextColor()
		{
			// Read from the text tool's font rather than a stored field, so it reflects the last
			// SetTextFont call.
			return ((TextTool)m_views[ViewType.Text]).TextFont.Color;
		}

		public bool LineDash()
		{
			return m_lineDash;
		}

		public bool IsReadOnly()
		{
			return m_readOnly;
		}

		public void SetReadOnly(bool a)
		{
			m_readOnly = a;
		}

		private void OnRender(ISysRender a)
		{
			// Only the current tool draws; the others stay silent.
			m_views[m_currentView].Draw(a);
		}

		/// <summary>
		/// Tools were built with a null page, so this must run before input reaches them;
		/// UpdateCursor also reads m_page.
		/// </summary>
		public void SetPage(IPage a)
		{
			m_page = a;
			foreach (ToolBase value in m_views.Values)
			{
				value.SetPage(a);
			}
		}

		private void OnPanelMouseDown(bool leftButton, Point location)
		{
			if (m_readOnly)
			{
				return;
			}
			if (leftButton)
			{
				// The panel takes focus before the tool sees the press.
				m_paintPanel.Focus();
				Point pointInClient = m_transformatter.Translate(location);
				m_views[m_currentView].OnMouseDown(pointInClient);
			}
		}

		private void OnPanelMouseMove(Point location, bool leftButton)
		{
			if (m_readOnly)
			{
				return;
			}
			// A move without the left button only refreshes the cursor; drags are passed on to the
			// tool.
			if (!leftButton)
			{
				UpdateCursor();
				return;
			}
			Point pointInDevice = m_transformatter.Translate(location);
			m_views[m_currentView].OnMouseMove(pointInDevice);
		}

		private void OnPanelMouseUp(bool leftButton, Point location)
		{
			if (m_readOnly)
			{
				return;
			}
			if (!leftButton)
			{
				return;
			}
			Point pointInDevice = m_transformatter.Translate(location);
			m_views[m_currentView].OnMouseUp(pointInDevice);
			// Every tool except Curve works once: after a release the controller falls back to the
			// selection tool and raises ViewSwitched. Curve stays active for more strokes.
			if (m_currentView != ViewType.Curve)
			{
				SwitchView(ViewType.Operation);
			}
		}

		private void UpdateCursor()
		{
			if (m_currentView != ViewType.Operation)
			{
				return;
			}
			// The cursor is read from the panel instead of the event point, then turned into
			// client and page coordinates.
			Point cursorPosition = m_paintPanel.GetCursorPosition();
			Point e = m_paintPanel.PointToClient(cursorPosition);
			e = m_transformatter.Translate(e);
			// Resize handles are tested first, so a handle lying over a shape shows its resize
			// cursor rather than the move cursor.
			IResizeAction resizeAction = m_page.HotPointTest(e);
			if (resizeAction != null)
			{
				m_paintPanel.SetCursor(resizeAction.Cursor);
				return;
			}
			IView hitView = m_page.HitTest(e);
			if (hitView != null)
			{
				// Over a view, holding Ctrl shows Hand; otherwise SizeAll.
				m_paintPanel.SetCursor(m_paintPanel.IsCtrlDown() ? SoltadexCursor.Hand : SoltadexCursor.SizeAll);
			}
			else
			{
				m_paintPanel.SetCursor(SoltadexCursor.Default);
			}
		}

		public void SwitchView(ViewType a)
		{
			// Switching to the type already active does nothing and raises no event.
			if (a != m_currentView)
			{
				m_currentView = a;
				if (this.ViewSwitched != null)
				{
					this.ViewSwitched(a);
				}
			}
		}

		public void SetLineColor(Color a)
		{
			m_normalColor = a;
			foreach (ToolBase value in m_views.Values)
			{
				// SelectTool never gets the colour; the stored value also backs LineColor().
				if (!(value is SelectTool))
				{
					value.LineColor = a;
				}
			}
		}

		public void SetFilledColor(Color a)
		{
			m_filledColor = a;
			foreach (ToolBase value in m_views.Values)
			{
				if (!(value is SelectTool))
				{
					value.FilledColor = a;
				}
			}
		}

		public void SetLineWidth(float a)
		{
			m_lineWidth = a;
			foreach (ToolBase value in m_views.Values)
			{
				// Width reaches drawing tools only; both SelectTool and TextTool are skipped.
				if (!(value is SelectTool) && !(value is TextTool))
				{
					value.LineWidth = a;
				}
			}
		}

		public void SetLineDash(bool a)
		{
			m_lineDash = a;
			foreach (ToolBase value in m_views.Values)
			{
				if (!(value is SelectTool))
				{
					value.LineDash = a;
				}
			}
		}

		public void SetTextFont(TextFont a)
		{
			((TextTool)m_views[ViewType.Text]).TextFont = a;
		}

		/// <summary>
		/// This sets the text tool's MinimumSize, not a font size.
		/// </summary>
		public void SetTextSize(Size a)
		{
			((TextTool)m_views[ViewType.Text]).MinimumSize = a;
		}
	}
}
