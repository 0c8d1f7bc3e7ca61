/*
 * Splits measuring from drawing. IRender only computes the sizes that strings and mixed
 * text-and-emotion content take. ISysRender adds a drawing context, a separate compute-graphics
 * object and primitives for rectangles, ellipses, triangles, arcs, images, strings and emotion
 * text.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Telrorix.ChatRendering
{
    public interface IRender
    {
        Size ComputeStringRenderSize(string str, int fontSize);
        /// <summary>
        /// This overload adds a maximum width.
        /// </summary>
        Size ComputeStringRenderSize(string str, int fontSize, int maxWidth);

        /// <summary>
        /// The parameters match RenderTextEmotion, so a measured size can correspond to what is
        /// later drawn with the same arguments.
        /// </summary>
        Size ComputeTextEmotionRenderSize(string fontName, int fontSize, Size emotionSize, int maxTextWidth, string contentStr, Dictionary<uint, uint> emotions);
    }

    public interface ISysRender : IRender
    {
        void SetDrawingContext(object drawingContext);
        void SetComputeGraphics(object _computeGraphics);

        void FillRectangle(Color color, Rectangle rectangle);
        void FillEllipse(Color color, Point center, int radiusX, int radiusY);
        void DrawImage(object image, Rectangle rectangle);
        void DrawString(Color color, Point position, string str, int emSize, int maxWidth = 0, string fontName = null);
        void FillTriangle(Color color, Point pt1, Point pt2, Point pt3);
        void DrawArc(Color color, int radius, Point arcStart, Point arcEnd, bool clockwise);
        /// <summary>
        /// Unlike DrawArc, this also takes the arc's center.
        /// </summary>
        void FillArc(Color color, int radius, Point center, Point arcStart, Point arcEnd, bool clockwise);
        void RenderTextEmotion(Color backgroundColor, Color fontColor, Point position, string fontName, int fontSize, Size emotionSize, int maxTextWidth, string contentStr, Dictionary<uint, uint> emotions);
        /// <summary>
        /// Unlike RenderTextEmotion, this returns a string and takes selection start and end points
        /// plus a selection background color.
        /// </summary>
        string RenderTextEmotionSelected(Color color, Point position, string fontName, int fontSize, Size emotionSize,
            int maxTextWidth, string contentStr, Dictionary<uint, uint> emotions, Point SelectionStart, Point SelectionEnd,Color selectionBack);
    }
}
