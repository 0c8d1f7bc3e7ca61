/*
 * Holds eight hit areas named for the corners and edge midpoints of a shape, and turns a drag on
 * one of them into a new rectangle. HitTest picks the area under a point. GetCursor maps that
 * position to a resize cursor. GetRectangleResized builds the result from the stored _rectangle
 * and the drag's end point, so the caller passes it the position HitTest returned. The _isSelected
 * flag is read by every branch of GetRectangleResized and chooses between free rectangles and
 * squares.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using SOLTADEX.Passive;
using ESBasic.Geometry;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 盛放矩形的八个HotPoint。
    /// </summary>
    [Serializable]
    public class RectHotPointCache
    {
        /// <summary>
        /// Rectangle that GetRectangleResized resizes; each branch reads its edges, and the edge or
        /// corner opposite the dragged handle is the part that stays fixed.
        /// </summary>
        private Rectangle _rectangle;

        #region 绘图对象的状态

        /// <summary>
        /// When true, every branch of GetRectangleResized builds a square; when false, an edge
        /// handle changes one dimension only and a corner handle changes both freely.
        /// </summary>
        private bool _isSelected;

        #endregion

        #region Property

        /// <summary>
        /// 左上角矩形
        /// </summary>
        public Rectangle LeftTop { get; set; }

        /// <summary>
        /// 右上角矩形
        /// </summary>
        public Rectangle RightTop { get; set; }

        /// <summary>
        /// 左下角矩形
        /// </summary>
        public Rectangle LeftBot { get; set; }

        /// <summary>
        /// 右下角矩形
        /// </summary>
        public Rectangle RightBot { get; set; }

        /// <summary>
        /// 左中矩形
        /// </summary>
        public Rectangle LeftMid { get; set; }

        /// <summary>
        /// 右中矩形
        /// </summary>
        public Rectangle RightMid { get; set; }

        /// <summary>
        /// 上中矩形
        /// </summary>
        public Rectangle TopMid { get; set; }

        /// <summary>
        /// 下中矩形
        /// </summary>
        public Rectangle BotMid { get; set; }

        #endregion

        #region Method

        /// <summary>
        /// Returns the first handle whose rectangle contains pt, or null when pt lies on no handle;
        /// Rectangle.Contains excludes the right and bottom edges, so a point exactly on those
        /// borders misses that handle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RectHotPointPosition? HitTest(Point pt)
        {
            // Corners are tested before edge midpoints, so where handle areas overlap, as on a
            // very small shape, the corner wins; reordering these tests changes which handle a
            // click grabs.
            if (this.LeftTop.Contains(pt))
            {
                return RectHotPointPosition.LeftTop;
            }
            else if (this.RightTop.Contains(pt))
            {
                return RectHotPointPosition.RightTop;
            }
            else if (this.LeftBot.Contains(pt))
            {
                return RectHotPointPosition.LeftBot;
            }
            else if (this.RightBot.Contains(pt))
            {
                return RectHotPointPosition.RightBot;
            }
            else if (this.LeftMid.Contains(pt))
            {
                return RectHotPointPosition.LeftMid;
            }
            else if (this.RightMid.Contains(pt))
            {
                return RectHotPointPosition.RightMid;
            }
            else if (this.TopMid.Contains(pt))
            {
                return RectHotPointPosition.TopMid;
            }
            else if (this.BotMid.Contains(pt))
            {
                return RectHotPointPosition.BotMid;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取将要缩放的矩形。不得对之进行截边，只能在绘图对象自己的绘制方法中截边。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Rectangle GetRectangleResized(RectHotPointPosition hpType, Point endPt)
        {
            // Every path assigns rt once, and each result is computed from _rectangle rather than
            // from an earlier result, so repeated calls during one drag with the current pointer
            // position do not accumulate.
            Rectangle rt;
            // For the four corners the opposite corner is the anchor and is passed with endPt to
            // GeometryHelper: CreateSquare when _isSelected is set, CreateRectangle otherwise;
            // endPt may cross past the anchor and is handed over unchanged.
            if (hpType == RectHotPointPosition.LeftTop)
            {
                if (this._isSelected)
                {
                    rt = GeometryHelper.CreateSquare(new Point(this._rectangle.Right, this._rectangle.Bottom), endPt);
                }
                else
                {
                    rt = GeometryHelper.CreateRectangle(endPt, new Point(this._rectangle.Right, this._rectangle.Bottom));
                }
            }
            else if (hpType == RectHotPointPosition.RightTop)
            {
                if (this._isSelected)
                {
                    rt = GeometryHelper.CreateSquare(new Point(this._rectangle.Left, this._rectangle.Bottom), endPt);
                }
                else
                {
                    rt = GeometryHelper.CreateRectangle(endPt, new Point(this._rectangle.Left, this._rectangle.Bottom));
                }
            }
            else if (hpType == RectHotPointPosition.LeftBot)
            {
                if (this._isSelected)
                {
                    rt = GeometryHelper.CreateSquare(new Point(this._rectangle.Right, this._rectangle.Top), endPt);
                }
                else
                {
                    rt = GeometryHelper.CreateRectangle(endPt, new Point(this._rectangle.Right, this._rectangle.Top));
                }
            }
            else if (hpType == RectHotPointPosition.RightBot)
            {
                if (this._isSelected)
                {
                    rt = GeometryHelper.CreateSquare(new Point(this._rectangle.Left, this._rectangle.Top), endPt);
                }
                else
                {
                    rt = GeometryHelper.CreateRectangle(endPt, new Point(this._rectangle.Left, this._rectangle.Top));
                }
            }
            else if (hpType == RectHotPointPosition.TopMid)
            {
                // TopMid keeps the bottom edge fixed; endPt.Y past Bottom flips the result below
                // that edge instead of giving a negative height.
                if (this._isSelected)
                {
                    if (endPt.Y > this._rectangle.Bottom)
                    {
                        int wdt = endPt.Y - this._rectangle.Bottom;
                        // Square of side wdt hung below the old bottom and centred on the old
                        // vertical midline: with Left 10, Width 100, Bottom 70 and endPt.Y 90, wdt
                        // is 20 and the square is (50, 70, 20, 20), centre x 60.
                        rt = new Rectangle(new Point(this._rectangle.Left + this._rectangle.Width / 2 - wdt / 2, this._rectangle.Bottom),
                                           new Size(wdt, wdt));
                    }
                    else
                    {
                        int wdt = endPt.Y - this._rectangle.Top;
                        rt = new Rectangle(new Point(this._rectangle.Left + wdt / 2, endPt.Y),
                                           new Size(this._rectangle.Bottom - endPt.Y, this._rectangle.Bottom - endPt.Y));
                    }
                }
                else
                {
                    if (endPt.Y > this._rectangle.Bottom)
                    {
                        // With Left 10, Top 20, Width 100, Height 50: endPt.Y 90 gives (10, 70,
                        // 100, 20) below the old shape, while endPt.Y 40 in the else branch gives
                        // (10, 40, 100, 30); endPt.Y equal to Bottom gives height 0.
                        rt = new Rectangle(new Point(this._rectangle.Left, this._rectangle.Bottom),
                                           new Size(this._rectangle.Width, endPt.Y - this._rectangle.Bottom));
                    }
                    else
                    {
                        rt = new Rectangle(new Point(this._rectangle.Left, endPt.Y),
                                           new Size(this._rectangle.Width, this._rectangle.Bottom - endPt.Y));
                    }
                }
            }
            else if (hpType == RectHotPointPosition.BotMid)
            {
                // BotMid mirrors TopMid with Top as the fixed edge, so the switch is endPt.Y
                // against Top rather than Bottom.
                if (this._isSelected)
                {
                    if (endPt.Y > this._rectangle.Top)
                    {
                        int wdt = endPt.Y - this._rectangle.Bottom;
                        rt = new Rectangle(new Point(this._rectangle.Left - wdt / 2, this._rectangle.Top),
                                           new Size(endPt.Y - this._rectangle.Top, endPt.Y - this._rectangle.Top));
                    }
                    else
                    {
                        int wdt = this._rectangle.Top - endPt.Y;
                        // Dragged to or above Top, the square of side Top - endPt.Y ends at the
                        // old top and is centred on the old vertical midline; Top 20 and endPt.Y 0
                        // give (50, 0, 20, 20) for Left 10, Width 100.
                        rt = new Rectangle(new Point(this._rectangle.Left + this._rectangle.Width / 2 - wdt / 2, endPt.Y),
                                           new Size(wdt, wdt));
                    }
                }
                else
                {
                    if (endPt.Y > this._rectangle.Top)
                    {
                        rt = new Rectangle(new Point(this._rectangle.Left, this._rectangle.Top),
                                           new Size(this._rectangle.Width, endPt.Y - this._rectangle.Top));
                    }
                    else
                    {
                        rt = new Rectangle(new Point(this._rectangle.Left, endPt.Y),
                                           new Size(this._rectangle.Width, this._rectangle.Top - endPt.Y));
                    }
                }
            }
            else if (hpType == RectHotPointPosition.LeftMid)
            {
                // LeftMid keeps the right edge fixed and compares endPt.X with Right to decide
                // which side of that edge the result lies on.
                if (this._isSelected)
                {
                    if (endPt.X < this._rectangle.Right)
                    {
                        int wdt = endPt.X - this._rectangle.Left;
                        rt = new Rectangle(new Point(endPt.X, this._rectangle.Top + wdt / 2),
                                           new Size(this._rectangle.Right - endPt.X, this._rectangle.Right - endPt.X));
                    }
                    else
                    {
                        int wdt = endPt.X - this._rectangle.Right;
                        // At or past Right, the square of side endPt.X - Right starts at the old
                        // right edge and is centred on the old horizontal midline.
                        rt = new Rectangle(new Point(this._rectangle.Right, this._rectangle.Top + this._rectangle.Height / 2 - wdt / 2),
                                           new Size(wdt, wdt));
                    }
                }
                else
                {
                    if (endPt.X < this._rectangle.Right)
                    {
                        // With Left 10, Width 100 (Right 110), Top 20, Height 50: endPt.X 30 gives
                        // (30, 20, 80, 50), and endPt.X 130 in the else branch gives (110, 20, 20,
                        // 50).
                        rt = new Rectangle(new Point(endPt.X, this._rectangle.Top),
                                           new Size(this._rectangle.Right - endPt.X, this._rectangle.Height));
                    }
                    else
                    {
                        rt = new Rectangle(new Point(this._rectangle.Right, this._rectangle.Top),
                                           new Size(endPt.X - this._rectangle.Right, this._rectangle.Height));
                    }
                }
            }
            else if (hpType == RectHotPointPosition.RightMid)
            {
                if (this._isSelected)
                {
                    if (endPt.X < this._rectangle.Left)
                    {
                        int wdt = this._rectangle.Left - endPt.X;
                        // RightMid keeps the left edge fixed; left of it, the square of side Left
                        // - endPt.X ends at the old left edge and is centred vertically on the old
                        // midline.
                        rt = new Rectangle(new Point(endPt.X, this._rectangle.Top + this._rectangle.Height / 2 - wdt / 2),
                                           new Size(wdt, wdt));
                    }
                    else
                    {
                        int wdt = endPt.X - this._rectangle.Right;
                        rt = new Rectangle(new Point(this._rectangle.Left, this._rectangle.Top - wdt / 2),
                                           new Size(endPt.X - this._rectangle.Left, endPt.X - this._rectangle.Left));
                    }
                }
                else
                {
                    if (endPt.X < this._rectangle.Left)
                    {
                        // Unlocked, the height is kept: endPt.X before Left spans endPt.X to Left,
                        // otherwise the result runs from Left to endPt.X, so endPt.X equal to Left
                        // gives width 0.
                        rt = new Rectangle(new Point(endPt.X, this._rectangle.Top),
                                           new Size(this._rectangle.Left - endPt.X, this._rectangle.Height));
                    }
                    else
                    {
                        rt = new Rectangle(new Point(this._rectangle.Left, this._rectangle.Top),
                                           new Size(endPt.X - this._rectangle.Left, this._rectangle.Height));
                    }
                }
            }
            else
            {
                // Reached for any position value other than the eight tested above.
                rt = Rectangle.Empty;
            }
            return rt;
        }

        /// <summary>
        /// Static and independent of _rectangle: the top-left/bottom-right pair gets SizeNWSE, the
        /// other diagonal SizeNESW, top and bottom midpoints SizeNS, left and right midpoints
        /// SizeWE, and any other value keeps the Default set first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SoltadexCursor GetCursor(RectHotPointPosition hpType)
        {
            SoltadexCursor cursor = SoltadexCursor.Default;
            if (hpType == RectHotPointPosition.LeftTop ||
                hpType == RectHotPointPosition.RightBot)
            {
                cursor = SoltadexCursor.SizeNWSE;
            }
            else if (hpType == RectHotPointPosition.TopMid ||
                     hpType == RectHotPointPosition.BotMid)
            {
                cursor = SoltadexCursor.SizeNS;
            }
            else if (hpType == RectHotPointPosition.LeftBot ||
                     hpType == RectHotPointPosition.RightTop)
            {
                cursor = SoltadexCursor.SizeNESW;
            }
            else if (hpType == RectHotPointPosition.LeftMid ||
                     hpType == RectHotPointPosition.RightMid)
            {
                cursor = SoltadexCursor.SizeWE;
            }
            return cursor;
        }

        #endregion
    }
}
