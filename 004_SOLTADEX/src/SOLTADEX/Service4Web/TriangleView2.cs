/*
 * Carries one triangle's drawing data for the web side as plain settable properties, with no
 * checks on their values.
 */
using System.Collections.Generic;
using System.Drawing;
using SOLTADEX.Passive;
using SOLTADEX.Paint;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// WebUI图元Triangle
    /// </summary>
    public class TriangleView2
    {
        public string ID { get; set; }

        public bool Selected { get; set; }

        public Color FilledColor { get; set; }

        public float LineWidth { get; set; }

        public Color LineColor { get; set; }

        public string Content { get; set; }

        public Color Color4Moving { get; set; }

        /// <summary>
        /// Nothing here limits the list to three points, and it stays null until set.
        /// </summary>
        public List<Point> Points { get; set; }
    }
}
