/*
 * Measures text for layout with SkiaSharp, always using one typeface loaded from a TTF file that
 * RenderSettings names, cached by font name. Each method splits text on '\n', strips '\r',
 * measures every character, then wraps each line into rows with TakeSegment. MeasureTextBounds
 * gives either the rect of the last character or the bounds of the whole block, and
 * MeasureTextAtPoint shifts that rect by an origin. LayoutCharBounds measures each growing prefix
 * this way to build one rect per visual row, keyed by Y. MeasureWrappedText walks the same rows to
 * find the rect of the character at an index.
 */
using ESBasic.ObjectManagement.Managers;
using CPF.Drawing;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Telrorix.ChatRendering;
using Localization;
using Point = CPF.Drawing.Point;

namespace TextMeasurement
{
    /// <summary>
    /// All members are static, and the typeface cache is the only shared state; each measuring
    /// method builds its own SKPaint and disposes it when done.
    /// </summary>
    internal class TextMeasurer
    {
        /// <summary>
        /// Filled lazily by GetTypeface, one entry per font name, and shared by every call.
        /// </summary>
        private static ObjectManager<string, SKTypeface> typefaceCache = new ObjectManager<string, SKTypeface>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static SKTypeface GetTypeface()
        {
            try
            {
                // The lookup uses RenderSettings.TextFontName rather than the family of the CPF
                // font passed in, so every measurement uses this one typeface.
                var skFont = typefaceCache.Get(RenderSettings.TextFontName);
                if (skFont == null)
                { 
                    // Builds the path from the resource directory and the font name, e.g. "fonts"
                    // and "Main" give "fonts/Main.ttf".
                    var fontFilePath = RenderSettings.TtfResourceDirPath + '/'+ RenderSettings.TextFontName + ".ttf";
                    skFont = SKTypeface.FromFile(fontFilePath);
                    typefaceCache.Add(RenderSettings.TextFontName, skFont);
                }

                return skFont;
            }
            catch (Exception)
            {
                // Any failure while loading yields null, and callers assign that result to
                // paint.Typeface as it is.
                return null;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static double MeasureCharWidth(char character, CPF.Drawing.Font font)
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.TextEncoding = SKTextEncoding.Utf8;
                paint.IsAntialias = true;
                paint.Typeface = GetTypeface();
                paint.TextSize = font.FontSize;
                // MeasureAllChar returns a (text, width) pair for each character, and only the
                // width of the first pair is used.
                var widths = CPF.Skia.Extension.MeasureAllChar(paint, character.ToString());
                return widths[0].Item2;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static CPF.Drawing.Rect MeasureTextBounds(string text, CPF.Drawing.Font font, float maxWidth)
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.TextEncoding = SKTextEncoding.Utf8;
                paint.IsAntialias = true;
                paint.Typeface = GetTypeface();
                paint.TextSize = font.FontSize;
                // The CPF style value is cast to SkiaSharp's paint style enum by its numeric
                // value.
                paint.Style = (SKPaintStyle)font.FontStyle;

                if (text.Length == 0)
                {
                    // Empty text is replaced with string resource 330 so that one row still has
                    // something to measure.
                    text = StringResources.TqyD7f2sA4(330);
                }

                // A single UTF-16 unit or a surrogate pair counts as one character, unless the
                // text equals resource 156; it returns its width and one FontSpacing of height at
                // (0, 0).
                bool isSingleChar = (text.Length == 1 || (text.Length == 2 && char.IsSurrogate(text[0])))
                    && text != StringResources.TqyD7f2sA4(156);
                float height = 0f;
                int lineCount = 0;
                if (isSingleChar)
                {
                    float width = CPF.Skia.Extension.MeasureString(paint, text);
                    float charHeight = paint.FontSpacing;
                    return new CPF.Drawing.Rect(new Point(0f, height), new Size(width, charHeight));
                }

                // Stays 0 except on Linux when the family matches resource 318, where it takes the
                // strikeout thickness and is subtracted once per row from the Y values returned.
                float lineGap = 0f;
                string[] lines = text.Split('\n');
                float maxLineWidth = 0f;
                for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
                {
                    string line = lines[lineIndex].Trim('\r');
                    // Text ending in '\n' splits with a final empty entry, e.g. "ab\n" gives
                    // ["ab", ""], so the trailing empty line is not counted as a row.
                    if (lineIndex == lines.Length - 1 && string.IsNullOrEmpty(line))
                    {
                        break;
                    }

                    IList<ValueTuple<string, float>> charWidths = CPF.Skia.Extension.MeasureAllChar(paint, line);
                    if (font.FontFamily == StringResources.TqyD7f2sA4(318) && RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        lineGap = paint.FontMetrics.StrikeoutThickness.Value;
                    }

                    int position = 0;
                    bool hasMore;
                    do
                    {
                        // The limit is rounded up, so 99.2 becomes 100; the segment reports how
                        // many characters fit and their total width.
                        ValueTuple<int, float, string> segment = TakeSegment(charWidths, position, (float)Math.Ceiling(maxWidth), false);
                        if (position + segment.Item1 <= charWidths.Count)
                        {
                            position += segment.Item1;
                        }

                        maxLineWidth = Math.Max(maxLineWidth, segment.Item2);
                        height += paint.FontSpacing;
                        lineCount++;
                        // More rows remain while position is still below the character count.
                        hasMore = position <= charWidths.Count - 1;

                        // On the last row of a non-empty final line, the result is the rect of the
                        // last character only. Left is the row width minus that character's width.
                        // Top is the row's top less the gaps, e.g. three rows at spacing 20 with
                        // no gap give height 60 and top 40.
                        if (lineIndex == lines.Length - 1 && !hasMore)
                        {
                            float lastCharWidth = charWidths[charWidths.Count - 1].Item2;
                            float left = segment.Item2 - lastCharWidth;
                            float top = (float)(height - paint.FontSpacing - (lineCount - 1) * lineGap);
                            return new CPF.Drawing.Rect(new Point(left, top), new Size(lastCharWidth, paint.FontSpacing));
                        }
                    }
                    while (hasMore);
                }

                // Reached only when the final line is empty; Y is the top of the last row, e.g. (3
                // − 1) × 20 = 40, and the size spans the widest row and the full height.
                float offsetY = (float)((lineCount - 1) * (paint.FontSpacing - lineGap));
                return new CPF.Drawing.Rect(new Point(0f, offsetY), new Size(maxLineWidth, height));
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ObjectManager<float, CPF.Drawing.Rect> LayoutCharBounds(string text, CPF.Drawing.Point origin, CPF.Drawing.Font font, float maxWidth, int startIndex, int endIndex)
        {
            float firstLineY = 0f;
            var lineBounds = new ObjectManager<float, CPF.Drawing.Rect>();
            // Each character from startIndex up to but not including endIndex is handled, so
            // endIndex may not exceed text.Length.
            for (int index = startIndex; index < endIndex; index++)
            {
                string prefix = text.Substring(0, index + 1);
                string lastChar = prefix.Substring(prefix.Length - 1, 1);
                if (lastChar == "\r")
                {
                    continue;
                }

                // The prefix ends with this character, so its rect is normally that character's
                // rect; the whole prefix is measured again on each pass.
                CPF.Drawing.Rect charRect = TextMeasurer.MeasureTextAtPoint(prefix, origin, font, maxWidth);
                CPF.Drawing.Rect bounds = new CPF.Drawing.Rect();
                // While the recorded Y is still 0, each character sets it again, so the first
                // nonzero Y becomes the reference.
                if (firstLineY == 0f)
                {
                    firstLineY = charRect.Y;
                }

                // Characters measured above the reference row are dropped.
                if (charRect.Y < firstLineY)
                {
                    continue;
                }

                if (!lineBounds.Contains(charRect.Y))
                {
                    bounds = charRect;
                }
                else
                {
                    bounds = lineBounds.Get(charRect.Y);
                    // Widens the row rect so its right edge reaches the character's right edge,
                    // e.g. X 10 W 5 plus a character at X 15 W 6 gives W 5 + (21 − 15) = 11.
                    bounds.Width = bounds.Width + ((charRect.X + charRect.Width) - bounds.X - bounds.Width);
                    bounds.Height = charRect.Height;
                }

                // The row rect is stored under its own Y, which matches the character's Y.
                lineBounds.Add(bounds.Y, bounds);
            }

            return lineBounds;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static CPF.Drawing.Rect MeasureTextAtPoint(string text, CPF.Drawing.Point origin, CPF.Drawing.Font font, float maxWidth)
        {
            CPF.Drawing.Rect rect = TextMeasurer.MeasureTextBounds(text, font, maxWidth);
            CPF.Drawing.Point location = new CPF.Drawing.Point(rect.X, rect.Y);
            location.Offset(origin.X, origin.Y);
            rect.X = location.X;
            rect.Y = location.Y;
            return rect;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static CPF.Drawing.Rect MeasureWrappedText(string text, CPF.Drawing.Font font, float maxWidth, int index)
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.TextEncoding = SKTextEncoding.Utf8;
                paint.IsAntialias = true;
                paint.Typeface = GetTypeface();
                paint.TextSize = font.FontSize;

                bool isSingleChar = text.Length == 1 || (text.Length == 2 && char.IsSurrogate(text[0]));
                if (isSingleChar)
                {
                    // For one character, index 0 gives an empty string and width 0, and index 1
                    // gives the character's width.
                    float width = CPF.Skia.Extension.MeasureString(paint, text.Remove(index));
                    float charHeight = paint.FontSpacing;
                    return new CPF.Drawing.Rect(new CPF.Drawing.Size(width, charHeight));
                }

                string[] lines = text.Split('\n');
                float maxLineWidth = 0f;
                // Starts at 1, so every Y returned here is 1 above a multiple of FontSpacing.
                float height = 1f;
                for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
                {
                    string line = lines[lineIndex].Trim('\r');
                    if (lineIndex == lines.Length - 1 && line == "")
                    {
                        break;
                    }

                    IList<ValueTuple<string, float>> charWidths = CPF.Skia.Extension.MeasureAllChar(paint, line);
                    int position = 0;
                    bool hasMore;
                    do
                    {
                        ValueTuple<int, float, string> segment = TakeSegment(charWidths, position, (float)Math.Ceiling(maxWidth), false);
                        // The index lies on this row; offsetX sums the widths of the characters
                        // before it on the row, and Y is the top of the row.
                        if (segment.Item1 >= index)
                        {
                            float offsetX = 0f;
                            for (int charIndex = 0; charIndex < index; charIndex++)
                            {
                                offsetX += charWidths[position + charIndex].Item2;
                            }

                            Point location = new Point(offsetX, height);
                            float charWidth = charWidths[position + index].Item2;
                            return new CPF.Drawing.Rect(location, new CPF.Drawing.Size(charWidth, paint.FontSpacing));
                        }

                        if (position + segment.Item1 <= charWidths.Count)
                        {
                            position += segment.Item1;
                        }

                        maxLineWidth = Math.Max(maxLineWidth, segment.Item2);
                        height += paint.FontSpacing;
                        hasMore = position <= charWidths.Count - 1;
                        // Makes the index relative to the start of the next row.
                        index -= segment.Item1;
                    }
                    while (hasMore);

                    // Also takes away the stripped '\r' characters and the '\n' separator, e.g.
                    // "ab\r" trimmed to "ab" subtracts 1 + 1 = 2.
                    index -= lines[lineIndex].Length - line.Length + 1;
                }

                // When the index is not found, the result is the size of the widest row and the
                // total height, including the starting 1.
                return new CPF.Drawing.Rect(new CPF.Drawing.Size(maxLineWidth, height));
            }
        }

        /// <summary>
        /// 获取一段文字，不出现半个emoji(从指定位置开始)
        /// </summary>
        /// <param name="charWidths">每个字符及其宽度</param>
        /// <param name="start">从文字的什么位置开始</param>
        /// <param name="lineWidth">每行总宽度</param>
        /// <param name="buildText">是否拼接出这段文字</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static ValueTuple<int, float, string> TakeSegment(IList<ValueTuple<string, float>> charWidths, int start, float lineWidth, bool buildText = true)
        {
            // Greedy fill: characters are added until the width exceeds lineWidth. E.g. widths 40,
            // 40, 40 with limit 100 reach 120 on the third, which is removed, giving (2, 80).
            float width = 0f;
            int count = 0;
            for (int index = start; index < charWidths.Count; ++index)
            {
                count++;
                width += charWidths[index].Item2;
                bool exceeded = width > lineWidth;
                if (exceeded)
                {
                    // The overflowing character is kept when it is the first one, so a 150-wide
                    // character with limit 100 gives (1, 150) and the callers' row loops always
                    // advance.
                    bool notFirst = !(index == start);
                    if (notFirst)
                    {
                        width -= charWidths[index].Item2;
                        count--;
                    }

                    break;
                }
            }

            string segmentText = string.Empty;
            // Every call in this class passes false, so only the count and the width matter there;
            // when start equals the count, the result is (0, 0, "").
            bool shouldBuild = count > 0 && buildText;
            if (shouldBuild)
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                for (int index = start; index < start + count; index++)
                {
                    builder.Append(charWidths[index].Item1);
                }

                segmentText = builder.ToString();
            }

            return (count, width, segmentText);
        }
    }
}
