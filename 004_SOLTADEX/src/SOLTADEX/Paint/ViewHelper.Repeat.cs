/*
 * Tests whether a point lies near a line segment, first with a cheap rectangle check and then by
 * the point's distance to the line.
 */
using System;
using System.Drawing;
using ESBasic.Geometry;

namespace SOLTADEX.Paint
{
    public static class ViewHelper
    {
        /// <summary>
        /// 线段的中点起始点，线段末点，判断目标点是否位置在此线段上。
        /// </summary>
        /// <param name="lineStart"></param>
        /// <param name="lineEnd"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static bool PointIsOnLine(Point lineStart, Point lineEnd, Point target)
        {
            //1、可行性判断加速：
            Rectangle rect = GeometryHelper.CreateRectangle(lineStart, lineEnd);
            // The endpoints' rectangle is widened by 5 on each side, so points just beside a
            // horizontal or vertical segment still pass.
            rect.Width += 10;
            rect.Height += 10;
            rect.Location = new Point(rect.Location.X - 5, rect.Location.Y - 5);
            if (!rect.Contains(target))
            {
                return false;
            }

            //2、检查点之间的距离是否小于设定的距离
            Triangle tri = new Triangle(lineStart, lineEnd, target);
            float lineLen = ESBasic.Geometry.GeometryHelper.ComputeLineLength(lineStart, lineEnd);
            // Twice the area divided by the base gives the height: with (0,0), (10,0) and target
            // (5,3), an area of 15 gives 3.
            float dist = 2*tri.Area / lineLen;

            return !(dist > 20);
        }

    }
}
