/*
 * Serializable font description holding a name, size and colour. The parameterless constructor
 * leaves the defaults: 黑体 at size 12 in black. Equals treats two instances as equal only when all
 * three values match.
 */
using System;
using System.Drawing;

namespace SOLTADEX.Paint
{
    [Serializable]
    public class TextFont
    {
        public TextFont()
        {
        }

        /// <summary>
        /// Stores every argument as given. A null name or a non-positive size is kept unchanged.
        /// </summary>
        public TextFont(string fontName, float fontSize, Color color)
        {
            this.m_name = fontName;
            this.m_size = fontSize;
            this.m_color = color;
        }

        private float m_size = 12.0F;
        public float FontSize
        {
            get { return m_size; }
            set { m_size = value; }
        }
        private string m_name = "黑体";
        public string FontName
        {
            get { return m_name; }
            set { m_name = value; }
        }
        private Color m_color = Color.Black;
        public Color Color
        {
            get { return m_color; }
            set { m_color = value; }
        }
        public override bool Equals(object obj)
        {
            TextFont f = obj as TextFont;
            if (f == null)
            {
                return false;
            }
            // The name comparison is ordinal and case-sensitive, the size must match exactly, and
            // Color's == also compares named versus plain ARGB state.
            return f.m_name == m_name && f.m_size == m_size && f.m_color == m_color;
        }
    }
}
