/*
 * Decides whether a point is near a line segment: it must lie within 20 of the line through the
 * endpoints and inside their rectangle widened by 5 on each side.
 */
using System;
using System.Drawing;
using ESBasic;
using ESBasic.Geometry;

namespace SOLTADEX.Paint
{
    public static class ViewHelper
    {
        /// <summary>
        /// 判断target是否在线段lineStart，lineEnd上。
        /// </summary>
        public static bool PointIsOnLine(Point lineStart, Point lineEnd, Point target)
        {
            bool rlt = false;
            Triangle tr = new Triangle(lineStart, lineEnd, target);
            float length = GeometryHelper.ComputeLineLength(lineStart, lineEnd);
            float dist = 2 * tr.Area / length; //点到直线的距离。
            // The rectangle check runs only after the distance test passes; otherwise the result
            // stays false.
            if (!(dist > 20f))
            {
                Rectangle rect = GeometryHelper.CreateRectangle(lineStart, lineEnd);
                rect.Location = new Point(rect.Location.X - 5, rect.Location.Y - 5);
                rect.Width += 10;
                rect.Height += 10;
                rlt = rect.Contains(target);
            }
            return rlt;
        }
    }
}
