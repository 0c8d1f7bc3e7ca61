/*
 * Builds the eight resize handles of a rectangle and answers what a drag needs: which handle lies
 * under a point, which cursor it shows, and what rectangle a drag to a given point produces. The
 * constructor fixes the rectangle, the lock-ratio flag and all handle bounds once. HitTest,
 * GetRectangleResized and GetCursor only read that state, so a moved or resized shape needs a new
 * instance unless the handle properties are reassigned. A caller hit-tests and passes the returned
 * position to GetRectangleResized with each pointer position.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

using SOLTADEX.Passive;

namespace SOLTADEX.Paint
{
    [Serializable]
    public class RectHotPointCache
    {
        /// <summary>
        /// Rectangle as it was when the cache was built; every resize is computed from it rather
        /// than from an earlier result, so repeated calls during one drag do not accumulate.
        /// </summary>
        private Rectangle m_rectangle;
        /// <summary>
        /// When true, GetRectangleResized returns squares; when false, edge handles change one
        /// dimension and corner handles change both.
        /// </summary>
        private bool m_lockRatio;

        /// <summary>
        /// Hit areas from Handles.HandleHelper.GetHandleBounds, one for each anchor point the
        /// constructor computes.
        /// </summary>
        public Rectangle LeftTop { get; set; }
        public Rectangle RightTop { get; set; }
        public Rectangle LeftBot { get; set; }
        public Rectangle RightBot { get; set; }
        public Rectangle LeftMid { get; set; }
        public Rectangle RightMid { get; set; }
        public Rectangle TopMid { get; set; }
        public Rectangle BotMid { get; set; }

        /// <summary>
        /// The handles sit on the corners and the edge midpoints of the rectangle.
        /// </summary>
        public RectHotPointCache(Rectangle rectangle, bool lockRatio)
        {
            this.m_rectangle = rectangle;
            this.m_lockRatio = lockRatio;
            // Midpoints use integer division, so a positive odd size rounds toward Left or Top:
            // Left 10 and Width 101 give midX 60.
            int midX = rectangle.Left + rectangle.Width / 2;
            int midY = rectangle.Top + rectangle.Height / 2;
            // Right and Bottom are X + Width and Y + Height, points that Rectangle.Contains counts
            // as outside the shape, so the right and bottom anchors lie just beyond it.
            this.LeftTop = Handles.HandleHelper.GetHandleBounds(new Point(rectangle.Left, rectangle.Top));
            this.RightTop = Handles.HandleHelper.GetHandleBounds(new Point(rectangle.Right, rectangle.Top));
            this.LeftBot = Handles.HandleHelper.GetHandleBounds(new Point(rectangle.Left, rectangle.Bottom));
            this.RightBot = Handles.HandleHelper.GetHandleBounds(new Point(rectangle.Right, rectangle.Bottom));
            this.LeftMid = Handles.HandleHelper.GetHandleBounds(new Point(rectangle.Left, midY));
            this.RightMid = Handles.HandleHelper.GetHandleBounds(new Point(rectangle.Right, midY));
            this.TopMid = Handles.HandleHelper.GetHandleBounds(new Point(midX, rectangle.Top));
            this.BotMid = Handles.HandleHelper.GetHandleBounds(new Point(midX, rectangle.Bottom));
        }

        /// <summary>
        /// Checks corners first and edge midpoints after, returning on the first hit, so
        /// overlapping handles on a small shape resolve to the corner; null means pt is on no
        /// handle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Nullable<RectHotPointPosition> HitTest(Point pt) 
        {
            if (LeftTop.Contains(pt)) return RectHotPointPosition.LeftTop;
            if (RightTop.Contains(pt)) return RectHotPointPosition.RightTop;
            if (LeftBot.Contains(pt)) return RectHotPointPosition.LeftBot;
            if (RightBot.Contains(pt)) return RectHotPointPosition.RightBot;
            if (LeftMid.Contains(pt)) return RectHotPointPosition.LeftMid;
            if (RightMid.Contains(pt)) return RectHotPointPosition.RightMid;
            if (TopMid.Contains(pt)) return RectHotPointPosition.TopMid;
            if (BotMid.Contains(pt)) return RectHotPointPosition.BotMid;
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Rectangle GetRectangleResized(RectHotPointPosition hpType, Point endPt) 
        {                        
            // Stays Rectangle.Empty and is returned as such when hpType is none of the eight
            // tested positions.
            Rectangle newRect = Rectangle.Empty;
            bool leftTop = hpType == RectHotPointPosition.LeftTop;
            bool rightTop = hpType == RectHotPointPosition.RightTop;
            bool rightBot = hpType == RectHotPointPosition.RightBot;
            bool leftBot = hpType == RectHotPointPosition.LeftBot;
            bool topMid = hpType == RectHotPointPosition.TopMid;
            bool rightMid = hpType == RectHotPointPosition.RightMid;
            bool botMid = hpType == RectHotPointPosition.BotMid;
            bool leftMid = hpType == RectHotPointPosition.LeftMid;

            // Tests against the fixed edge, used only by the TopMid and RightMid branches; LeftMid
            // and BotMid compare against Right and Top inline.
            bool beyondBottom = endPt.Y > this.m_rectangle.Bottom;
            bool beyondLeft = endPt.X < this.m_rectangle.Left;
            // Corner handles pass the opposite corner as anchor together with endPt to ESBasic's
            // GeometryHelper, CreateSquare under lockRatio and CreateRectangle otherwise, and each
            // corner branch returns directly.
            if (leftTop)
            {
                if (this.m_lockRatio)
                {
                    newRect = ESBasic.Geometry.GeometryHelper.CreateSquare(new Point(this.m_rectangle.Right, this.m_rectangle.Bottom), endPt);
                    return newRect;
                }
                else
                {
                    newRect = ESBasic.Geometry.GeometryHelper.CreateRectangle(endPt,
                        new Point(this.m_rectangle.Right, this.m_rectangle.Bottom));
                }
                return newRect;
            }
            else if (rightTop)
            {
                if (this.m_lockRatio)
                {
                    newRect = ESBasic.Geometry.GeometryHelper.CreateSquare(new Point(this.m_rectangle.Left, this.m_rectangle.Bottom), endPt);
                    return newRect;
                }
                else
                {
                    newRect = ESBasic.Geometry.GeometryHelper.CreateRectangle(endPt,
                        new Point(this.m_rectangle.Left, this.m_rectangle.Bottom));
                }
                return newRect;
            }
            else if (rightBot)
            {
                if (this.m_lockRatio)
                {
                    newRect = ESBasic.Geometry.GeometryHelper.CreateSquare(new Point(this.m_rectangle.Left, this.m_rectangle.Top), endPt);
                    return newRect;
                }
                else
                {
                    newRect = ESBasic.Geometry.GeometryHelper.CreateRectangle(endPt,
                        new Point(this.m_rectangle.Left, this.m_rectangle.Top));
                }
                return newRect;
            }
            else if (leftBot)
            {
                if (this.m_lockRatio)
                {
                    newRect = ESBasic.Geometry.GeometryHelper.CreateSquare(new Point(this.m_rectangle.Right, this.m_rectangle.Top), endPt);
                    return newRect;
                }
                else
                {
                    newRect = ESBasic.Geometry.GeometryHelper.CreateRectangle(endPt,
                        new Point(this.m_rectangle.Right, this.m_rectangle.Top));
                }
                return newRect;
            }

            else if (leftMid)
            {
                if (this.m_lockRatio)
                {
                    // LeftMid keeps the right edge fixed; endPt.X at or past Right puts the result
                    // to the right of that edge.
                    if (endPt.X < this.m_rectangle.Right)
                    {
                        int distance = endPt.X - this.m_rectangle.Left;
                        newRect = new Rectangle(new Point(endPt.X, this.m_rectangle.Top + distance / 2),
                            new Size(this.m_rectangle.Right - endPt.X, this.m_rectangle.Right - endPt.X));
                    }
                    else
                    {
                        int distance = endPt.X - this.m_rectangle.Right;
                        // Square of side distance starting at the old Right and centred on the old
                        // midline: Top 20, Height 50, Right 110 and endPt.X 130 give (110, 35, 20,
                        // 20), centre y 45.
                        newRect = new Rectangle(new Point(this.m_rectangle.Right, this.m_rectangle.Top + this.m_rectangle.Height / 2 - distance / 2),
                            new Size(distance, distance));
                    }
                }
                else
                {
                    if (endPt.X < this.m_rectangle.Right)
                    {
                        // Unlocked LeftMid keeps Top and the height, here written as Bottom - Top;
                        // with Left 10, Width 100, endPt.X 30 gives (30, 20, 80, 50).
                        newRect = new Rectangle(new Point(endPt.X, this.m_rectangle.Top),
                            new Size(this.m_rectangle.Right - endPt.X, this.m_rectangle.Bottom - this.m_rectangle.Top));
                    }
                    else
                    {
                        newRect = new Rectangle(new Point(this.m_rectangle.Right, this.m_rectangle.Top),
                            new Size(endPt.X - this.m_rectangle.Right, this.m_rectangle.Height));
                    }
                }
                return newRect;
            }
            else if (rightMid)
            {
                if (this.m_lockRatio)
                {
                    // beyondLeft means endPt.X lies left of the fixed left edge, so the result is
                    // built to the left of it.
                    if (beyondLeft)
                    {
                        int distance = this.m_rectangle.Left - endPt.X;
                        // Square of side Left - endPt.X ending at the old Left and centred
                        // vertically: Left 10, endPt.X 0, Top 20, Height 50 give (0, 40, 10, 10),
                        // centre y 45.
                        newRect = new Rectangle(new Point(endPt.X, this.m_rectangle.Top + this.m_rectangle.Height / 2 - distance / 2),
                            new Size(distance, distance));
                    }
                    else
                    {
                        int distance = endPt.X - this.m_rectangle.Right;
                        newRect = new Rectangle(new Point(this.m_rectangle.Left, this.m_rectangle.Top - distance / 2),
                            new Size(endPt.X - this.m_rectangle.Left, endPt.X - this.m_rectangle.Left));
                    }
                }
                else
                {
                    if (beyondLeft)
                    {
                        // Unlocked RightMid keeps Top and Height; with Left 10, endPt.X 60 the
                        // else branch gives (10, 20, 50, 50), and endPt.X equal to Left gives
                        // width 0.
                        newRect = new Rectangle(new Point(endPt.X, this.m_rectangle.Top), new Size(this.m_rectangle.Left - endPt.X, this.m_rectangle.Height));
                    }
                    else
                    {
                        newRect = new Rectangle(new Point(this.m_rectangle.Left, this.m_rectangle.Top), new Size(endPt.X - this.m_rectangle.Left, this.m_rectangle.Height));
                    }
                }
                return newRect;
            }
            else if (botMid)
            {
                if (this.m_lockRatio)
                {
                    // BotMid switches on endPt.Y against the fixed Top; at or above Top the result
                    // lies above the old rectangle.
                    if (endPt.Y > this.m_rectangle.Top)
                    {
                        int distance = endPt.Y - this.m_rectangle.Bottom;
                        newRect = new Rectangle(new Point(this.m_rectangle.Left - distance / 2, this.m_rectangle.Top),
                            new Size(endPt.Y - this.m_rectangle.Top, endPt.Y - this.m_rectangle.Top));
                    }
                    else
                    {
                        int distance = this.m_rectangle.Top - endPt.Y;
                        // Square of side Top - endPt.Y ending at the old Top and centred on the
                        // old vertical midline: Left 10, Width 100, Top 20 and endPt.Y 0 give (50,
                        // 0, 20, 20).
                        newRect = new Rectangle(new Point(this.m_rectangle.Left + this.m_rectangle.Width / 2 - distance / 2, endPt.Y),
                            new Size(distance, distance));
                    }
                }
                else
                {
                    if (endPt.Y > this.m_rectangle.Top)
                    {
                        // Unlocked, Left and the width are kept; endPt.Y 40 with Top 20 gives
                        // height 20 starting at Top.
                        newRect = new Rectangle(new Point(this.m_rectangle.Left, this.m_rectangle.Top), new Size(this.m_rectangle.Width, endPt.Y - this.m_rectangle.Top));
                    }
                    else
                    {
                        newRect = new Rectangle(new Point(this.m_rectangle.Left, endPt.Y), new Size(this.m_rectangle.Width, this.m_rectangle.Top - endPt.Y));
                    }
                }
                return newRect;
            }              
            else if (topMid)
            {               
                if (this.m_lockRatio)
                { 
                    // beyondBottom means the top handle was dragged past the fixed bottom edge, so
                    // the result hangs below it.
                    if (beyondBottom)
                    {
                        int distance = endPt.Y - this.m_rectangle.Bottom;
                        // With Left 10, Width 100, Bottom 70 and endPt.Y 90: distance 20 and
                        // square (50, 70, 20, 20), centred on x 60.
                        newRect = new Rectangle(new Point(this.m_rectangle.Left + this.m_rectangle.Width / 2 - distance / 2, this.m_rectangle.Bottom),
                            new Size(distance, distance));
                    }
                    else
                    {
                        int distance = endPt.Y - this.m_rectangle.Top;
                        newRect = new Rectangle(new Point(this.m_rectangle.Left + distance / 2, endPt.Y),
                            new Size(this.m_rectangle.Bottom - endPt.Y, this.m_rectangle.Bottom - endPt.Y));
                    }
                }
                else
                {
                    if (beyondBottom)
                    {
                        newRect = new Rectangle(new Point(this.m_rectangle.Left, this.m_rectangle.Bottom),
                            new Size(this.m_rectangle.Width, endPt.Y - this.m_rectangle.Bottom));
                    }
                    else
                    {
                        // Unlocked and not past Bottom: spans endPt.Y to the old Bottom, so
                        // endPt.Y 40 with Bottom 70 gives height 30 and endPt.Y equal to Bottom
                        // gives height 0.
                        newRect = new Rectangle(new Point(this.m_rectangle.Left, endPt.Y),
                            new Size(this.m_rectangle.Width, this.m_rectangle.Bottom - endPt.Y));
                    }
                }
                return newRect;
            } 
            return newRect;
        }


        /// <summary>
        /// 根据修改点类型获取光标类型。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SoltadexCursor GetCursor(RectHotPointPosition hpType) 
        {
            // One cursor for each diagonal corner pair, SizeNS for the vertical midpoints, SizeWE
            // for the horizontal ones, and Default for anything else.
            SoltadexCursor result;            
            if (hpType == RectHotPointPosition.LeftTop || hpType == RectHotPointPosition.RightBot)
            {
                result = SoltadexCursor.SizeNWSE;
            }
            else if (hpType == RectHotPointPosition.RightTop || hpType == RectHotPointPosition.LeftBot)
            {
                result = SoltadexCursor.SizeNESW;
            }
            else if (hpType == RectHotPointPosition.BotMid || hpType == RectHotPointPosition.TopMid)
            {
                result = SoltadexCursor.SizeNS;
            }
            else if (hpType == RectHotPointPosition.LeftMid || hpType == RectHotPointPosition.RightMid)
            {
                result = SoltadexCursor.SizeWE;
            }
            else
            {
                result = SoltadexCursor.Default;
            }
            return result;
        }
    }
}
