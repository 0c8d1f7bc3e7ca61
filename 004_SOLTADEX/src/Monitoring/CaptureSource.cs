/*
 * Holds a position, a total count and a frame size, each written through a setter method and read
 * back through a matching getter method. Progress divides position by total, and ToString puts all
 * four values into a format string decoded from resources.
 */
using System;

namespace Monitoring
{
    internal class CaptureSource
    {
        #region field
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int index;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int total;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Drawing.Size resolution;
        #endregion
        public CaptureSource()
        {
        }
        #region property
        public int Index()
        {
            return this.index;
        }

        public void SetIndex(int value)
        {
            this.index = value;
        }

        public int Total()
        {
            return this.total;
        }

        public void SetTotal(int value)
        {
            this.total = value;
        }

        public System.Drawing.Size Resolution()
        {
            return this.resolution;
        }

        public void SetResolution(System.Drawing.Size value)
        {
            this.resolution = value;
        }
        #endregion

        public float Progress()
        {
            // The division is done in float, so it never truncates or throws: index 3 and total 4
            // give 0.75. A total of 0 gives positive infinity, or NaN when the index is also 0.
            return (float)this.Index() / this.Total();
        }

        public override string ToString()
        {
            // String.Format fills placeholders by position, so index, total, width and height are
            // {0} to {3} in the decoded format.
            return string.Format(Resources.ResourceStringDecoder.DecodeResourceString(3706), this.Index(), this.Total(), this.Resolution().Width, this.Resolution().Height);
        }
    }
}
