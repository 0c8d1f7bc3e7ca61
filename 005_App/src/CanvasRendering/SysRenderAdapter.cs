namespace CanvasRendering
{
	/// <summary>
	/// Shared by every instance through static fields. The key is built from colour, width and
	/// dash, so each such combination creates one style that is reused for the life of the process.
	/// </summary>
	internal class SysRenderAdapter : SOLTADEX.Passive.ISysRender
	{
		private static ESBasic.ObjectManagement.Managers.ObjectManager<string, Styling.BorderStyle> penManager;

		private CPF.Drawing.DrawingContext drawingContext;

		private static ESBasic.ObjectManagement.Managers.ObjectManager<string, CPF.Drawing.Font> fontManager;

		/// <summary>
		/// The key is System.Drawing.Color, whose equality also compares the name and known-colour
		/// state. Color.Red and Color.FromArgb(255, 0, 0) therefore get separate cache entries.
		/// </summary>
		private static ESBasic.ObjectManagement.Managers.ObjectManager<System.Drawing.Color, CPF.Drawing.Brush> brushManager;

		/// <summary>
		/// Initializes the <see cref="T:CanvasRendering.SysRenderAdapter" /> class.
		/// </summary>
		static SysRenderAdapter()
		{
			penManager = new ESBasic.ObjectManagement.Managers.ObjectManager<string, Styling.BorderStyle>();
			fontManager = new ESBasic.ObjectManagement.Managers.ObjectManager<string, CPF.Drawing.Font>();
			brushManager = new ESBasic.ObjectManagement.Managers.ObjectManager<System.Drawing.Color, CPF.Drawing.Brush>();
		}

		public SysRenderAdapter()
		{
		}

		public SysRenderAdapter(CPF.Drawing.DrawingContext drawingContext)
		{
			this.drawingContext = drawingContext;
		}

		/// <summary>
		/// Sets the drawing context.
		/// </summary>
		/// <param name="drawingContext">The drawing context.</param>
		public void SetDrawingContext(CPF.Drawing.DrawingContext drawingContext)
		{
			this.drawingContext = drawingContext;
		}

		/// <summary>
		/// Gets the native pen.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="width">The width.</param>
		/// <param name="dash">if set to <c>true</c> [dash].</param>
		/// <returns></returns>
		private Styling.BorderStyle GetNativePen(System.Drawing.Color color, float width, bool dash)
		{
			// Pens are cached by colour, width and dash together. Any two calls that differ in one
			// of these get separate BorderStyle objects.
			string text = string.Format(Localization.ResourceCipher.ReadEmbeddedString(176), color, width, dash);
			if (!penManager.Contains(text))
			{
				// The style's fill comes from the brush cache, so pens and brushes of the same
				// colour share one brush instance.
				Styling.BorderStyle style = new Styling.BorderStyle(width, GetNativeBrush(color), false);
				if (dash)
				{
					style.Dashed = dash;
				}
				penManager.Add(text, style);
			}
			return penManager.Get(text);
		}

		/// <summary>
		/// Gets the native brush.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <returns></returns>
		private CPF.Drawing.Brush GetNativeBrush(System.Drawing.Color color)
		{
			if (!brushManager.Contains(color))
			{
				CPF.Drawing.Color color2 = CPF.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
				CPF.Drawing.SolidColorBrush brush = new CPF.Drawing.SolidColorBrush(color2);
				brushManager.Add(color, brush);
			}
			return brushManager.Get(color);
		}

		/// <summary>
		/// Gets the native font.
		/// </summary>
		/// <param name="fontFamily">The font family.</param>
		/// <param name="size">The size.</param>
		/// <returns></returns>
		private CPF.Drawing.Font GetNativeFont(string fontFamily, float size)
		{
			// Fonts are cached by family and size, always with the Regular style.
			string text = string.Format(Localization.ResourceCipher.ReadEmbeddedString(202), fontFamily, size);
			if (!fontManager.Contains(text))
			{
				fontManager.Add(text, new CPF.Drawing.Font(fontFamily, size, CPF.Drawing.FontStyles.Regular));
			}
			return fontManager.Get(text);
		}

		/// <summary>
		/// Draws the curve.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="points">The points.</param>
		/// <param name="width">The width.</param>
		/// <param name="dash">if set to <c>true</c> [dash].</param>
		public void DrawCurve(System.Drawing.Color color, System.Drawing.Point[] points, float width = 1f, bool dash = false)
		{
			Styling.BorderStyle style = GetNativePen(color, width, dash);
			// Draws each consecutive pair as its own segment. An array with fewer than two points
			// draws nothing, and a null array throws.
			for (int i = 0; i < points.Length; i++)
			{
				if (i + 1 == points.Length)
				{
					return;
				}
				CPF.Drawing.Point p = SOLTADEX.Cpf.CpfRenderHelper.Convert4System_Point(points[i]);
				CPF.Drawing.Point p2 = SOLTADEX.Cpf.CpfRenderHelper.Convert4System_Point(points[i + 1]);
				CPF.Drawing.Stroke stroke = style.Stroke;
				drawingContext.DrawLine(stroke, style.Fill, p, p2);
			}
		}

		/// <summary>
		/// Draws the ellipse.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="rect">The rect.</param>
		/// <param name="width">The width.</param>
		/// <param name="dash">if set to <c>true</c> [dash].</param>
		public void DrawEllipse(System.Drawing.Color color, System.Drawing.Rectangle rect, float width = 1f, bool dash = false)
		{
			Styling.BorderStyle style = GetNativePen(color, width, dash);
			// Width / 2 is integer division before the float conversion. A rectangle at X = 10
			// with width 5 gives centre 12 and radius 2.
			float centerX = rect.X + rect.Width / 2;
			float centerY = rect.Y + rect.Height / 2;
			CPF.Drawing.Point position = new CPF.Drawing.Point(centerX, centerY);
			CPF.Drawing.Brush brush = style.Fill;
			CPF.Drawing.Stroke pen = style.Stroke;
			float num = rect.Width / 2;
			float num2 = rect.Height / 2;
			drawingContext.DrawEllipse(brush, pen, position, num, num2);
		}

		/// <summary>
		/// Draws the image.
		/// </summary>
		/// <param name="bmp">The BMP.</param>
		/// <param name="position">The position.</param>
		public void DrawImage(object bmp, System.Drawing.Rectangle position)
		{
			// The argument must be an SoltadexImage whose Target is a CPF Image, or the casts throw
			// InvalidCastException.
			SOLTADEX.Passive.SoltadexImage soltadexImage = (SOLTADEX.Passive.SoltadexImage)bmp;
			CPF.Drawing.Image image = (CPF.Drawing.Image)soltadexImage.Target;
			// The whole source image is scaled into the destination rectangle.
			CPF.Drawing.Rect rect = new CPF.Drawing.Rect(0f, 0f, image.Width, image.Height);
			drawingContext.DrawImage(image, SOLTADEX.Cpf.CpfRenderHelper.Convert4Rectangle(position), rect, 1f);
		}

		/// <summary>
		/// Draws the line.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="width">The width.</param>
		/// <param name="p1">The p1.</param>
		/// <param name="p2">The p2.</param>
		/// <param name="dash">if set to <c>true</c> [dash].</param>
		/// <param name="arrowStyle">The arrow style.</param>
		public void DrawLine(System.Drawing.Color color, float width, System.Drawing.Point p1, System.Drawing.Point p2, bool dash = false, SOLTADEX.Passive.LineArrowStyle arrowStyle = SOLTADEX.Passive.LineArrowStyle.None)
		{
			CPF.Drawing.Point position = new CPF.Drawing.Point(p1.X, p1.Y);
			CPF.Drawing.Point position2 = new CPF.Drawing.Point(p2.X, p2.Y);
			// The pen is fetched with the caller's width, so the line keeps that width. The
			// adjustment below only sizes the arrowheads.
			Styling.BorderStyle style = GetNativePen(color, width, dash);
			// Widths under 5 become 6, and widths from 5 up to just under 8 become 8. Wider lines
			// keep their own width as the arrowhead half-size.
			if (width < 5f)
			{
				width = 6f;
			}
			else if (width < 8f)
			{
				width = 8f;
			}
			// This is the angle of the vector from p2 back to p1, so cos and sin point away from
			// the end. Example: p1 = (0,0), p2 = (100,0) gives an angle of pi, sin = 0 and cos =
			// -1.
			double num = System.Math.Atan2(position.Y - position2.Y, position.X - position2.X);
			double num2 = System.Math.Sin(num);
			double num3 = System.Math.Cos(num);
			if (arrowStyle == SOLTADEX.Passive.LineArrowStyle.Direction || arrowStyle == SOLTADEX.Passive.LineArrowStyle.Bidirection)
			{
				// For the example with width 6, the end arrow has base corners (94,-6) and (94,6)
				// and tip (114,0). The tip lies 14 units past p2, and the base lies 6 units back.
				float x = (int)(position2.X + (width * num3 - width * num2));
				float y = (int)(position2.Y + (width * num2 + width * num3));
				CPF.Drawing.Point position3 = new CPF.Drawing.Point(x, y);
				// The tip distance is a fixed 14 units and does not grow with width.
				float x2 = (int)(position2.X - 14.0 * num3);
				float y2 = (int)(position2.Y - 14.0 * num2);
				CPF.Drawing.Point tip = new CPF.Drawing.Point(x2, y2);
				float x3 = (int)(position2.X + (width * num3 + width * num2));
				float y3 = (int)(position2.Y - (width * num3 - width * num2));
				CPF.Drawing.Point position4 = new CPF.Drawing.Point(x3, y3);
				CPF.Drawing.PathGeometry pathGeometry = new CPF.Drawing.PathGeometry();
				pathGeometry.BeginFigure(position3.X, position3.Y);
				pathGeometry.LineTo(tip.X, tip.Y);
				pathGeometry.LineTo(position4.X, position4.Y);
				pathGeometry.EndFigure(isClosed: true);
				CPF.Drawing.Geometry geometry = new CPF.Drawing.Geometry(pathGeometry);
				drawingContext.FillGeometry(style.Fill, geometry);
			}
			if (arrowStyle == SOLTADEX.Passive.LineArrowStyle.Bidirection)
			{
				// This mirrors the end arrow at p1 with the signs flipped. It is only drawn for
				// Both, while End or Both draws the end arrow above.
				float x4 = (int)(position.X - (width * num3 - width * num2));
				float y4 = (int)(position.Y - (width * num2 + width * num3));
				CPF.Drawing.Point position5 = new CPF.Drawing.Point(x4, y4);
				float x5 = (int)(position.X + 14.0 * num3);
				float y5 = (int)(position.Y + 14.0 * num2);
				CPF.Drawing.Point tip2 = new CPF.Drawing.Point(x5, y5);
				float x6 = (int)(position.X - (width * num3 + width * num2));
				float y6 = (int)(position.Y + (width * num3 - width * num2));
				CPF.Drawing.Point position6 = new CPF.Drawing.Point(x6, y6);
				CPF.Drawing.PathGeometry pathGeometry = new CPF.Drawing.PathGeometry();
				pathGeometry.BeginFigure(position5.X, position5.Y);
				pathGeometry.LineTo(tip2.X, tip2.Y);
				pathGeometry.LineTo(position6.X, position6.Y);
				pathGeometry.EndFigure(isClosed: true);
				CPF.Drawing.Geometry geometry = new CPF.Drawing.Geometry(pathGeometry);
				drawingContext.FillGeometry(style.Fill, geometry);
			}
			// The line is drawn after the arrowheads, so it is painted over them.
			drawingContext.DrawLine(style.Stroke, style.Fill, SOLTADEX.Cpf.CpfRenderHelper.Convert4System_Point(p1), SOLTADEX.Cpf.CpfRenderHelper.Convert4System_Point(p2));
		}

		/// <summary>
		/// Draws the polygon.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="points">The points.</param>
		/// <param name="width">The width.</param>
		/// <param name="dash">if set to <c>true</c> [dash].</param>
		public void DrawPolygon(System.Drawing.Color color, System.Drawing.Point[] points, float width = 1f, bool dash = false)
		{
			Styling.BorderStyle style = GetNativePen(color, width, dash);
			CPF.Drawing.PathGeometry pathGeometry = new CPF.Drawing.PathGeometry();
			// Needs at least one point. An empty array throws IndexOutOfRangeException. The figure
			// is closed back to the first point.
			pathGeometry.BeginFigure(points[0].X, points[0].Y);
			for (int i = 1; i < points.Length; i++)
			{
				pathGeometry.LineTo(points[i].X, points[i].Y);
			}
			pathGeometry.EndFigure(isClosed: true);
			drawingContext.DrawPath(style.Fill, style.Stroke, pathGeometry);
		}

		/// <summary>
		/// Draws the rectangle.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="rect">The rect.</param>
		/// <param name="width">The width.</param>
		/// <param name="dash">if set to <c>true</c> [dash].</param>
		public void DrawRectangle(System.Drawing.Color color, System.Drawing.Rectangle rect, float width = 1f, bool dash = false)
		{
			Styling.BorderStyle style = GetNativePen(color, width, dash);
			CPF.Drawing.Rect rectangle = SOLTADEX.Cpf.CpfRenderHelper.Convert4Rectangle(rect);
			drawingContext.DrawRectangle(style.Fill, style.Stroke, rectangle);
		}

		/// <summary>
		/// Draws the string.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="fontFamily">The font family.</param>
		/// <param name="size">The size.</param>
		/// <param name="pos">The pos.</param>
		/// <param name="s">The s.</param>
		public void DrawString(System.Drawing.Color color, string fontFamily, float size, System.Drawing.Rectangle pos, string s)
		{
			CPF.Drawing.Font fontFamily2 = GetNativeFont(fontFamily, size);
			CPF.Drawing.Brush brush2 = GetNativeBrush(color);
			// Only the top-left corner of pos is used. Its width and height neither clip nor wrap
			// the text.
			float x = pos.X;
			float y = pos.Y;
			CPF.Drawing.Point position = new CPF.Drawing.Point(x, y);
			drawingContext.DrawString(position, brush2, s, fontFamily2);
		}

		/// <summary>
		/// Fills the ellipse.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="rect">The rect.</param>
		public void FillEllipse(System.Drawing.Color color, System.Drawing.Rectangle rect)
		{
			CPF.Drawing.Brush brush = GetNativeBrush(color);
			// Same integer halving as DrawEllipse, so odd sizes lose half a unit in centre and
			// radii.
			float centerX = rect.X + rect.Width / 2;
			float centerY = rect.Y + rect.Height / 2;
			CPF.Drawing.Point position = new CPF.Drawing.Point(centerX, centerY);
			float width = rect.Width / 2;
			float height = rect.Height / 2;
			drawingContext.FillEllipse(brush, position, width, height);
		}

		/// <summary>
		/// Fills the polygon.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="points">The points.</param>
		public void FillPolygon(System.Drawing.Color color, System.Drawing.Point[] points)
		{
			CPF.Drawing.PathGeometry pathGeometry = new CPF.Drawing.PathGeometry();
			// At least one point is required, as in DrawPolygon.
			pathGeometry.BeginFigure(points[0].X, points[0].Y);
			for (int i = 1; i < points.Length; i++)
			{
				pathGeometry.LineTo(points[i].X, points[i].Y);
			}
			pathGeometry.EndFigure(isClosed: true);
			CPF.Drawing.Geometry arg = new CPF.Drawing.Geometry(pathGeometry);
			drawingContext.FillGeometry(GetNativeBrush(color), arg);
		}

		/// <summary>
		/// Fills the rectangle.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <param name="rect">The rect.</param>
		public void FillRectangle(System.Drawing.Color color, System.Drawing.Rectangle rect)
		{
			// A width-1 solid pen is fetched only for its fill brush. This also caches that pen
			// entry for the colour.
			Styling.BorderStyle style = GetNativePen(color, 1f, dash: false);
			CPF.Drawing.Rect rect2 = SOLTADEX.Cpf.CpfRenderHelper.Convert4Rectangle(rect);
			drawingContext.FillRectangle(style.Fill, rect2);
		}
	}
}
