/*
 * Holds a border's width, fill and dash setting together with a CPF Stroke that the width and dash
 * setters keep updated.
 */
using CPF.Drawing;
using SOLTADEX;
namespace Styling
{
	internal class BorderStyle
	{
		private float strokeWidth;

		private CPF.Drawing.Brush fill;

		private bool dashed;

		private CPF.Drawing.Stroke stroke;

		internal BorderStyle(float strokeWidth, CPF.Drawing.Brush fill, bool dashed)
		{
			// The stroke is created first because the Dashed setter below writes to it.
			this.stroke = new CPF.Drawing.Stroke(strokeWidth);
			this.strokeWidth = strokeWidth;
			this.fill = fill;
			this.Dashed = dashed;
		}

		internal float StrokeWidth
		{
			get
			{
				return strokeWidth;
			}
			set
			{
				stroke.Width = value;
				strokeWidth = value;
			}
		}

		internal CPF.Drawing.Brush Fill
		{
			get
			{
				return fill;
			}
			set
			{
				fill = value;
			}
		}

		internal bool Dashed
		{
			get
			{
				return dashed;
			}
			set
			{
				// Setting false only clears the flag and leaves the stroke's DashStyle as it was.
				if (value)
				{
					stroke.DashStyle = global::CPF.Drawing.DashStyles.Dash;
				}
				dashed = value;
			}
		}

		internal CPF.Drawing.Stroke Stroke
		{
			get
			{
				return stroke;
			}
			set
			{
				stroke = value;
			}
		}
	}
}
