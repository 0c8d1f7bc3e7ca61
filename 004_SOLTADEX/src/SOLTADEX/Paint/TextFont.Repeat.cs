/*
 * Serializable description of a text font as name, size and colour, with value equality over those
 * three fields. Equals returns false for null or any non-TextFont argument. Otherwise it compares
 * size, name and colour in turn and stops at the first difference.
 */
using System;
using System.Drawing;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 字体
    /// </summary>
    [Serializable]
    public class TextFont
    {
        /// <summary>
        /// 字号
        /// </summary>
        public float FontSize
        {
            get { return fontSize; }
            set { fontSize = value; }
        }
        private float fontSize;

        /// <summary>
        /// 字体名称
        /// </summary>
        public string FontName
        {
            get { return fontName; }
            set { fontName = value; }
        }
        private string fontName;

        /// <summary>
        /// 颜色
        /// </summary>
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
        private Color color;

        public override bool Equals(object obj)
        {
            TextFont font = obj as TextFont;
            if (font == null)
            {
                return false;
            }

            // Uses exact float comparison, so 12 and 12.0001 differ. A NaN size makes a font
            // unequal even to itself.
            if (font.fontSize != this.fontSize)
            {
                return false;
            }

            // String != compares contents ordinally and with case, so "Arial" and "arial" are
            // different fonts.
            if (font.fontName != this.fontName)
            {
                return false;
            }

            if (font.color != this.color)
            {
                return false;
            }

            return true;
        }
    }
}
