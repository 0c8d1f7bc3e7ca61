/*
 * Records the points of one drag and turns them into a curve shape. OnPress resets the shared
 * point list, OnMove and OnRelease append points that differ from the last one, Draw previews the
 * path once it holds three points, and OnRelease turns a path of three or more points into a
 * CurveView registered through ViewRegistry.NewView.
 */
using System;
using System.Collections.Generic;
using SOLTADEX.Paint;
using SOLTADEX.Passive;
using ESBasic;
using ESBasic.Loggers;
using System.Drawing;

namespace CurveTools
{
    internal class CurveTool : DrawingToolBase
    {
        List<Point> m_PointList = new List<Point>();

        public override void OnPress(Point point)
        {
            base.OnPress(point);
            m_PointList.Clear();
            m_PointList.Add(point);
        }

        public override void OnMove(Point point)
        {
            // Comparing with the last point stops a pointer resting in place from growing the
            // list; the Count check avoids reading index -1 before any press.
            if (m_PointList.Count == 0 || !m_PointList[m_PointList.Count - 1].Equals(point))
            {
                m_PointList.Add(point);
            }

            base.OnMove(point);
        }

        public override void OnRelease(Point point)
        {
            base.OnRelease(point);

            #region 产生曲线

            if (m_PointList.Count == 0 || !m_PointList[m_PointList.Count - 1].Equals(point))
            {
                m_PointList.Add(point);
            }

            // A click without movement leaves one point, so no view is made and the list waits for
            // the next OnPress to clear it.
            bool isOK = (m_PointList.Count >= 3) ? true : false;
            if (isOK)
            {
                CurveView view = new CurveView(m_PointList.ToArray());
                m_PointList.Clear();
                view.LineColor = this.LineColor;
                view.LineWidth = this.LineWidth;
                view.LineDash = this.LineDash;

                ViewRegistry.NewView(view);

                //清除路径、刷新
                ScreenHost.Refresh();
            }

            #endregion
        }


        public override void Draw(ISysRender render)
        {
            if (m_PointList.Count >= 3)
            {
                render.DrawCurve(LineColor, m_PointList.ToArray(), LineWidth, LineDash);
            }
        }
    }
}
