/*
 * Carries one curve's drawing data for the web side as plain settable properties, with no logic or
 * checks between them.
 */
using System.Collections.Generic;
using System.Drawing;
using SOLTADEX.Passive;
using SOLTADEX.Paint;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 曲线
    /// </summary>
    public class CurveView2
    {
        public string ID { get; set; }

        public bool Selected { get; set; }

        public bool LineDash { get; set; }

        public bool CheckBoundary { get; set; }

        public float LineWidth { get; set; }

        public Color LineColor { get; set; }

        public string Content { get; set; }

        public Color Color4Moving { get; set; }

        /// <summary>
        /// Holds the assigned list itself, not a copy, and stays null until set.
        /// </summary>
        public List<Point> Points { get; set; }
    }
}
