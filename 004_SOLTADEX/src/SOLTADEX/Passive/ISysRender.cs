using System.Drawing;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// Drawing surface that the whiteboard renders shapes onto.
    /// </summary>
    public interface ISysRender
    {
        void DrawLine(Color color, float lineWidth, Point pt1, Point pt2, bool lineDash = false, LineArrowStyle style = LineArrowStyle.None);

        void DrawCurve(Color color, Point[] points, float lineWidth = 1f, bool dash = false);

        void DrawRectangle(Color color, Rectangle rectangle, float lineWidth = 1f, bool dash = false);

        void FillRectangle(Color color, Rectangle rectangle);

        void DrawEllipse(Color color, Rectangle rect, float lineWidth = 1f, bool dash = false);

        void FillEllipse(Color color, Rectangle rect);

        /// <summary>
        /// Takes the image as object so that any framework's image type can be passed.
        /// </summary>
        void DrawImage(object image, Rectangle rectangle);

        void DrawString(Color color, string fontName, float emSize, Rectangle rect, string str);

        void DrawPolygon(Color color, Point[] points, float lineWidth = 1f, bool dash = false);

        void FillPolygon(Color color, Point[] points);
    }
}
