/*
 * Draws chat content onto a CPF drawing context and measures text for layout. Before text
 * containing emotion images is measured, rendered or selected, GetTextEmotion turns it into a
 * cached MappingRecord: a render string with a placeholder slot for each emotion, plus a map from
 * slot index to emotion code. RenderTextEmotion, ComputeTextEmotionRenderSize and
 * RenderTextEmotionSelected all read that record. Brushes are cached statically per color and
 * fonts per instance per size. SetDrawingContext must be called first; until then the drawing
 * calls return without painting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Localization;
using Mapping.Records;
using TextMeasurement;

namespace ChatRendering
{
    /// <summary>
    /// Holds the emotion images, the current drawing context and the record cache. Every rendering
    /// and measuring method below shares this state.
    /// </summary>
    internal class ChatRenderer : Telrorix.ChatRendering.ISysRender, Telrorix.ChatRendering.IRender
    {
        /// <summary>
        /// Loaded once from resources. Each emotion slot is this string plus resource 336.
        /// GetTextEmotion records an emotion at the index two characters before the slot's end, and
        /// selection treats key..key+2 as one emotion.
        /// </summary>
        private string emotionPlaceholder;
        /// <summary>
        /// Keyed by emotion code. RenderTextEmotion indexes it directly, so a code with no image
        /// throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, CPF.Drawing.Image> emotionImages;
        private CPF.Drawing.DrawingContext context;
        /// <summary>
        /// Keyed by the string passed to GetTextEmotion. A stored record is returned only if its
        /// saved settings still match the current call.
        /// </summary>
        private ESBasic.ObjectManagement.Managers.ObjectManager<string, MappingRecord> textEmotionCache;

        /// <summary>
        /// Each value is cast to a CPF image here, so a value of any other type throws
        /// InvalidCastException during construction.
        /// </summary>
        public ChatRenderer(Dictionary<int, object> images)
        {
            emotionPlaceholder = StringResources.TqyD7f2sA4(330);
            // The font cache belongs to this instance, while both brush caches are static and
            // shared by all instances.
            fontCache = new ESBasic.ObjectManagement.Managers.ObjectManager<int, CPF.Drawing.Font>();
            textEmotionCache = new ESBasic.ObjectManagement.Managers.ObjectManager<string, MappingRecord>();
            Dictionary<int, CPF.Drawing.Image> dd = new Dictionary<int, CPF.Drawing.Image>();
            foreach (var item in images)
            {
                dd.Add(item.Key, (CPF.Drawing.Image)item.Value);
            }
            emotionImages = dd;
        }

        /// <summary>
        /// Must run before any drawing. A non-context object throws on the cast, and null fails
        /// when the antialias mode is set on it.
        /// </summary>
        public void SetDrawingContext(object drawingContext)
        {
            context = (CPF.Drawing.DrawingContext)drawingContext;
            context.AntialiasMode = CPF.Drawing.AntialiasMode.AntiAlias;
        }

        /// <summary>
        /// Measurement uses the context's DrawingFactory and TextMeasurer, so the graphics object
        /// passed here is not kept.
        /// </summary>
        public void SetComputeGraphics(object graphics)
        {
        }

        #region Color,Brush,Font-----------------------------------------------------------------------

        /// <summary>
        /// Shared by every renderer. Colors with equal ARGB and name compare equal and reuse one
        /// brush.
        /// </summary>
        static ESBasic.ObjectManagement.Managers.ObjectManager<System.Drawing.Color, CPF.Drawing.SolidColorBrush> brushCache;
        static ChatRenderer()
        {
            brushCache = new ESBasic.ObjectManagement.Managers.ObjectManager<System.Drawing.Color, CPF.Drawing.SolidColorBrush>();
            translucentBrushCache = new ESBasic.ObjectManagement.Managers.ObjectManager<System.Drawing.Color, CPF.Drawing.SolidColorBrush>();
        }
        /// <summary>
        /// Lazily creates a brush with the same alpha, red, green and blue components. It relies on
        /// the cache returning null for a missing color.
        /// </summary>
        CPF.Drawing.SolidColorBrush GetBrush(System.Drawing.Color c)
        {
            var r = brushCache.Get(c);
            if (r == null)
            {
                r = new CPF.Drawing.SolidColorBrush(CPF.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B));
                brushCache.Add(c, r);
            }
            return r;
        }

        static ESBasic.ObjectManagement.Managers.ObjectManager<System.Drawing.Color, CPF.Drawing.SolidColorBrush> translucentBrushCache;

        /// <summary>
        /// Used for the selection highlight. Alpha is forced to 66 whatever c.A is, so opaque red
        /// (255,255,0,0) becomes (66,255,0,0), about 26% opacity.
        /// </summary>
        CPF.Drawing.SolidColorBrush GetTranslucentBrush(System.Drawing.Color c)
        {
            var r = translucentBrushCache.Get(c);
            if (r == null)
            {
                r = new CPF.Drawing.SolidColorBrush(CPF.Drawing.Color.FromArgb(66, c.R, c.G, c.B));
                translucentBrushCache.Add(c, r);
            }
            return r;
        }


        private ESBasic.ObjectManagement.Managers.ObjectManager<int, CPF.Drawing.Font> fontCache;
        /// <summary>
        /// Cached by size only. A stored font whose family differs from the requested one, or whose
        /// size is zero, is rebuilt and stored again. Alternating families at one size therefore
        /// rebuild the font on each switch.
        /// </summary>
        private CPF.Drawing.Font GetFont(int fontSize, string fontFamilyName = null)
        {
            if (fontFamilyName == null)
            {
                fontFamilyName = Telrorix.ChatRendering.RenderSettings.TextFontName;
            }
            var r = fontCache.Get(fontSize);
            if (r.FontFamily != fontFamilyName || r.FontSize == 0)
            {
                r = new CPF.Drawing.Font(fontFamilyName, fontSize, CPF.Drawing.FontStyles.Regular);
                fontCache.Add(fontSize, r);
            }
            return r;
        }

        /// <summary>
        /// Draws left-aligned text at pt with a regular-style font. Drawing is skipped entirely
        /// when no context is set.
        /// </summary>
        public void DrawString(System.Drawing.Color color, System.Drawing.Point pt, string s, int fontSize, int lineSpace = 0, string fontFamilyName = null)
        {
            if (this.context == null) return;
            // A lineSpace of zero or less is sent to CPF as 10000.
            if (lineSpace <= 0)
                lineSpace = 10000;
            if (fontFamilyName == null)
            {
                fontFamilyName = Telrorix.ChatRendering.RenderSettings.TextFontName;
            }
            // float.MaxValue is passed in the width slot and trimming is None, so the text is not
            // cut off horizontally.
            this.context.DrawString(new CPF.Drawing.Point(pt.X, pt.Y), GetBrush(color), s, GetFont(fontSize, fontFamilyName), CPF.Drawing.TextAlignment.Left,
                                        lineSpace, new CPF.Drawing.TextDecoration(), float.MaxValue,
                                        CPF.Drawing.TextTrimming.None, new CPF.Drawing.Stroke(), null);


        }
        #endregion

        /// <summary>
        /// Converts the GDI rectangle to a CPF rect and delegates to DrawImageRect.
        /// </summary>
        public void DrawImage(object image, System.Drawing.Rectangle rect)
        {
            CPF.Drawing.Rect rc = new CPF.Drawing.Rect(rect.X, rect.Y, rect.Width, rect.Height);
            this.DrawImageRect(image, rc);
        }
        public void DrawImageRect(object imageObject, CPF.Drawing.Rect r)
        {
            // Objects that are not CPF images are ignored rather than throwing.
            CPF.Drawing.Image image = imageObject as CPF.Drawing.Image;
            if (image == null || this.context == null) return;

            // The source rect covers the whole image, so the full image is scaled into r at
            // opacity 1.
            this.context.DrawImage(image, r, new CPF.Drawing.Rect(0, 0, image.Width, image.Height), 1f);
        }

        public void FillEllipse(System.Drawing.Color c, System.Drawing.Point p, int width, int height)
        {
            if (this.context == null) return;
            CPF.Drawing.SolidColorBrush b = GetBrush(c);
            this.context.FillEllipse(b, new CPF.Drawing.Point((float)p.X, (float)p.Y), (float)width, (float)height);
        }

        public void FillRectangle(System.Drawing.Color c, System.Drawing.Rectangle r)
        {
            if (context == null) return;

            context.FillRectangle(GetBrush(c), new CPF.Drawing.Rect((float)r.X, (float)r.Y, (float)r.Width, (float)r.Height));
        }

        /// <summary>
        /// The path is closed with EndFigure(true), so p3 connects back to p1 before filling.
        /// </summary>
        public void FillTriangle(System.Drawing.Color c, System.Drawing.Point p1, System.Drawing.Point p2, System.Drawing.Point p3)
        {
            if (this.context == null) return;
            CPF.Drawing.PathGeometry path = new CPF.Drawing.PathGeometry();

            path.BeginFigure((float)p1.X, (float)p1.Y);
            path.LineTo((float)p2.X, (float)p2.Y);
            path.LineTo((float)p3.X, (float)p3.Y);
            path.EndFigure(true);

            context.FillPath(GetBrush(c), path);
        }

        /// <summary>
        /// Strokes a 2-pixel circular arc from p1 to p2 with equal radii and zero rotation. isLarge
        /// selects the larger of the two possible arcs, and false is passed for the sweep flag.
        /// </summary>
        public void DrawArc(System.Drawing.Color c, int radius, System.Drawing.Point p1, System.Drawing.Point p2, bool isLarge)
        {
            if (context == null) return;
            CPF.Drawing.PathGeometry arc = new CPF.Drawing.PathGeometry();

            arc.BeginFigure((float)p1.X, (float)p1.Y);
            arc.ArcTo(new CPF.Drawing.Point((float)p2.X, (float)p2.Y), new CPF.Drawing.Size(radius, radius), 0, isLarge, false);

            context.DrawPath(GetBrush(c), new CPF.Drawing.Stroke(2), arc);
        }//画圆弧
        /// <summary>
        /// Builds a pie-like shape: a straight line from p1 to p2, an arc to p3, then a close back
        /// to p1. It is filled with outlineColor.
        /// </summary>
        public void FillArc(System.Drawing.Color outlineColor, int radius, System.Drawing.Point p1, System.Drawing.Point p2, System.Drawing.Point p3, bool isLarge)
        {
            if (context == null) return;
            CPF.Drawing.PathGeometry arc = new CPF.Drawing.PathGeometry();

            arc.BeginFigure((float)p1.X, (float)p1.Y);
            arc.LineTo((float)p2.X, (float)p2.Y);
            arc.ArcTo(new CPF.Drawing.Point((float)p3.X, (float)p3.Y), new CPF.Drawing.Size(radius, radius), 0, isLarge, false);
            arc.EndFigure(true);

            context.FillPath(GetBrush(outlineColor), arc);
        }//填充圆弧

        /// <summary>
        /// Returns 0×0 for empty text or a missing context. Float sizes are truncated, so a
        /// measured width of 52.8 yields 52.
        /// </summary>
        public System.Drawing.Size ComputeStringRenderSize(string s, int fontSize)
        {
            if (this.context == null || String.IsNullOrEmpty(s)) return (new System.Drawing.Size(0, 0));

            CPF.Drawing.Size size = this.context.DrawingFactory.MeasureString(s, GetFont(fontSize));
            return (new System.Drawing.Size((int)size.Width, (int)size.Height));
        }

        /// <summary>
        /// 1 根据固有的要素计算出单行文本框内的文本最终渲染后的大小（加上表情）；
        /// </summary>
        public System.Drawing.Size ComputeStringRenderSize(string s, int fontSize, int lineSpace)
        {
            if (this.context == null || String.IsNullOrEmpty(s)) return (new System.Drawing.Size(0, 0));

            // Same as the two-argument overload, except lineSpace is passed to MeasureString.
            CPF.Drawing.Size size = this.context.DrawingFactory.MeasureString(s, GetFont(fontSize), lineSpace);
            return (new System.Drawing.Size((int)size.Width, (int)size.Height));
        }

        /// <summary>
        /// 2 根据固有要素计算出多行文本展示框内文本最终渲染后的大小（加上表情）。
        /// </summary>
        public System.Drawing.Size ComputeTextEmotionRenderSize(string text, int fontSize, System.Drawing.Size lineRectSzie, int lineSpace, string textFontFamilyName, Dictionary<uint, uint> emotions)
        {
            // The size is measured on the record's render string, which includes emotion slots and
            // inserted break strings, not on the raw text.
            MappingRecord item = this.GetTextEmotion(fontSize, lineRectSzie.Width, textFontFamilyName, emotions, lineSpace);
            return (this.ComputeStringRenderSize(item.GetPrefix(), fontSize, lineSpace));
        }



        /// <summary>
        /// 3 绘制出单行文本框内容（加上表情）；
        /// </summary>
        public void RenderTextEmotion(System.Drawing.Color color, System.Drawing.Color emotionColor, System.Drawing.Point startPoint, String s, int fontSize, System.Drawing.Size lineRectSize, int lineSpace, string fontFamilyName, Dictionary<uint, uint> emotions)
        {
            CPF.Drawing.Point point = new CPF.Drawing.Point((float)startPoint.X, (float)startPoint.Y);
            // Each emotion image is a square of side fontSize + 3, for example 15×15 at font size
            // 12.
            CPF.Drawing.Size size = new CPF.Drawing.Size(fontSize + 3, fontSize + 3);
            // With no emotions there is a single DrawString call and no image work.
            if (emotions == null || emotions.Count == 0)
            {
                this.DrawString(emotionColor, startPoint, fontFamilyName, fontSize, lineSpace);
            }
            else
            {
                CPF.Drawing.SolidColorBrush textBrush = this.GetBrush(emotionColor);
                // Text is drawn in emotionColor, while this brush from color fills the rectangle
                // behind each emotion image.
                CPF.Drawing.SolidColorBrush emotionBrush = this.GetBrush(color);
                MappingRecord item = this.GetTextEmotion(fontSize, size.Width, fontFamilyName, emotions, lineSpace);
                string renderText = item.GetPrefix();
                int renderLength = renderText.Length;
                // The whole render string is drawn once; the images are then painted over their
                // placeholder slots.
                this.DrawString(emotionColor, startPoint, renderText, fontSize, lineSpace);
                Dictionary<uint, uint> emotionMap = item.GetAliasMap();
                List<uint> positions = new List<uint>(emotionMap.Keys);
                // Ascending order, so the emotions are placed in reading order.
                positions.Sort((first, second) => first.CompareTo(second));
                CPF.Drawing.Point emotionPoint = new CPF.Drawing.Point((float)point.X, (float)point.Y);
                // offset is never advanced, so each precedingText runs from the start of the
                // string to the emotion's index. Positions 3 and 9 give prefixes of length 3 and
                // 9.
                uint offset = 0u;
                for (int i = 0; i < positions.Count; i++)
                {
                    uint length = positions[i] - offset;
                    string precedingText = renderText.Substring((int)offset, (int)length);
                    // The top-right corner of the measured prefix, shifted by the start point,
                    // marks where the slot begins.
                    emotionPoint = this.GetTextEndPoint(point, precedingText, fontSize, lineSpace);
                    // Shifts the image right so it is centred within the slot's measured width.
                    float shift = this.ComputeEmotionOffset(size.Width, fontSize);
                    emotionPoint.X = emotionPoint.X + shift;
                    this.DrawEmotion(point, this.emotionImages[(int)emotionMap[positions[i]]], emotionPoint, size, fontSize, precedingText, emotionBrush);
                }
            }
        }

        /// <summary>
        /// Measures placeholder + resource 336 + placeholder and returns half its X value minus
        /// half the image width. An X of 20 and a width of 15 give 10 - 7.5 = 2.5.
        /// </summary>
        private float ComputeEmotionOffset(float emotionWidth, int fontSize)
        {
            CPF.Drawing.Rect bounds = TextMeasurer.MeasureTextBounds(this.emotionPlaceholder + StringResources.TqyD7f2sA4(336) + this.emotionPlaceholder, this.GetFont(fontSize, null), 188f);
            return bounds.X / 2f - emotionWidth / 2f;
        }

        /// <summary>
        /// Fills a background rectangle and then draws the image on top of it, so the image stays
        /// visible over the text drawn beneath.
        /// </summary>
        private void DrawEmotion(CPF.Drawing.Point start, CPF.Drawing.Image image, CPF.Drawing.Point position, CPF.Drawing.Size size, int fontSize, string precedingText, CPF.Drawing.Brush background)
        {
            bool wrapped = false;
            // Resource 162 is the string GetTextEmotion inserts before a slot that must wrap. A
            // prefix ending with it means the emotion begins the next line.
            if (precedingText.EndsWith(StringResources.TqyD7f2sA4(162)))
            {
                wrapped = true;
            }
            int lineHeight = (int)this.GetFont(fontSize, null).DefaultLineHeight;
            if (wrapped)
            {
                // A wrapped emotion moves back to the start X and down one default line height of
                // the font.
                position = new CPF.Drawing.Point(start.X, position.Y + lineHeight);
            }
            CPF.Drawing.Rect bounds = TextMeasurer.MeasureTextBounds(this.emotionPlaceholder + StringResources.TqyD7f2sA4(336) + this.emotionPlaceholder, this.GetFont(fontSize, null), 199f);
            if (this.context == null) return;
            // The background is bounds.X wide and fontSize + 3 tall, matching the image height.
            this.context.FillRectangle(background, new CPF.Drawing.Rect(position, new CPF.Drawing.Size(bounds.X, fontSize + 3)));
            this.DrawImageRect(image, new CPF.Drawing.Rect(position, size));
        }
        /// <summary>
        /// An empty prefix yields the start point moved down 1 pixel, so an emotion at index 0 sits
        /// just below the start.
        /// </summary>
        private CPF.Drawing.Point GetTextEndPoint(CPF.Drawing.Point start, string s, int fontSize, double render2LineHeight)
        {
            CPF.Drawing.Point pt;
            if (!string.IsNullOrEmpty(s))
            {
                pt = this.MeasureTextTopRight(start, s, this.GetFont(fontSize, null), (float)render2LineHeight);
            }
            else
            {
                pt = new CPF.Drawing.Point(start.X, start.Y + 1f);
            }
            return pt;
        }
        /// <summary>
        /// Converts the measured bounds' top-right from text-relative to absolute coordinates. A
        /// TopRight of (40,0) with p at (10,20) gives (50,20).
        /// </summary>
        public CPF.Drawing.Point MeasureTextTopRight(CPF.Drawing.Point p, string s, CPF.Drawing.Font f, float lineSpace)
        {
            CPF.Drawing.Rect rect = TextMeasurer.MeasureTextBounds(s, f, lineSpace);
            CPF.Drawing.Point topRight = rect.TopRight;
            topRight.Offset(p.X, p.Y);
            return topRight;
        }
        #region region选取

        /// <summary>
        /// Highlights the text between the mouse-down and mouse-move points and returns the
        /// selected text. Emotion slots inside the selection are written back as their codes, and
        /// break strings are removed.
        /// </summary>
        public string RenderTextEmotionSelected(System.Drawing.Color renderColor, System.Drawing.Point startPoint, String text, int fontSize, System.Drawing.Size lineRectSize, int lineSpace, string fontFamilyName, Dictionary<uint, uint> emotions, System.Drawing.Point mouseDownPoint, System.Drawing.Point mouseMovePoint, System.Drawing.Color regionSymbolColor)
        {
            var font = GetFont(fontSize);
            int lineHeight = (int)font.DefaultLineHeight;
            CPF.Drawing.Point start = new CPF.Drawing.Point(startPoint.X, startPoint.Y);
            CPF.Drawing.Point mouseDown = new CPF.Drawing.Point(mouseDownPoint.X, mouseDownPoint.Y);
            CPF.Drawing.Point mouseMove = new CPF.Drawing.Point(mouseMovePoint.X, mouseMovePoint.Y);

            MappingRecord item = this.GetTextEmotion(fontSize, lineRectSize.Width, fontFamilyName, emotions, lineSpace);
            string allText = item.GetPrefix();

            // Equal points mean no drag, so nothing is painted and an empty string is returned.
            if (mouseDown.Equals(mouseMove))
                return "";

            int regionStart = 0;
            int regionEnd = allText.Length;

            // -1 marks the anchor index as not yet resolved.
            int extra = -1;
            // reverse is true when mouseDown does not come after mouseMove in reading order, which
            // is a forward drag.
            bool reverse = !IsUpper(mouseDown, mouseMove, lineHeight);

            // The absolute top-right of the whole text. A mouse-down at or beyond it anchors at
            // the text's end.
            var rMouseDown = this.MeasureTextTopRight(start, allText, font, lineSpace);
            if (!IsUpper(rMouseDown, mouseDown, lineHeight))
                extra = allText.Length;
            // A mouse-down before the start point anchors at index 0, overriding the end-of-text
            // case.
            if (IsUpper(start, mouseDown, lineHeight))
                extra = 0;

            // FindCharIndex never assigns its ref arguments, so regionStart and regionEnd still
            // span the whole text for both searches.
            if (extra == -1)
                extra = FindCharIndex(allText, start, mouseDown, reverse, ref regionStart, ref regionEnd, font, lineSpace);

            var extraEnd = FindCharIndex(allText, start, mouseMove, reverse, ref regionStart, ref regionEnd, font, lineSpace);
            // Orders the two indices so regionStart <= regionEnd whichever way the drag went.
            if (extra < extraEnd)
            {
                regionStart = extra;
                regionEnd = extraEnd;
            }
            else
            {
                regionStart = extraEnd;
                regionEnd = extra;
            }

            var emotionMap = item.GetAliasMap();
            var keys = emotionMap.Keys;

            bool findStart = false;
            bool findEnd = false;

            // An emotion slot occupies [key, key+2). A boundary landing inside a slot is snapped
            // outward: with key 5, a start of 6 becomes 5 and an end of 6 becomes 7. Only the
            // first match per boundary is applied.
            foreach (var key in keys)
            {
                if (key < regionStart && regionStart < key + 2 && !findStart)
                {
                    regionStart = (int)key;
                    findStart = true;
                }
                if (key < regionEnd && regionEnd < key + 2 && !findEnd)
                {
                    regionEnd = (int)key + 2;
                    findEnd = true;
                }
            }
            var fillBrush = GetTranslucentBrush(regionSymbolColor);

            // Gets one rectangle per laid-out character in the range and fills each with the
            // translucent brush. Painting is skipped without a context, but the string is still
            // built.
            var rects = TextMeasurer.LayoutCharBounds(allText, start, font, lineSpace, regionStart, regionEnd).GetAll();
            foreach (var rect in rects)
            {
                if (this.context != null) this.context.FillRectangle(fillBrush, rect);
            }

            // Copies characters up to regionEnd. The unselected head is stripped afterwards with
            // Remove(0, regionStart).
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < allText.Length; i++)
            {
                if (i >= regionEnd)
                    break;

                sb.Append(allText[i].ToString());
                // Replacements happen only inside the range, so the first regionStart characters
                // keep their length and the later Remove cuts exactly the head.
                if (i >= regionStart && i < regionEnd)
                {
                    if (allText[i] == '\u6728')
                    {
                        if (i - 1 >= 0)
                        {
                            if (allText[i - 1] == '!' && emotionMap.ContainsKey((uint)(i - 1)))
                            {
                                uint code = emotionMap[(uint)(i - 1)];
                                var emotionText = StringResources.TqyD7f2sA4(276) + code.ToString().PadLeft(3, '0') + StringResources.TqyD7f2sA4(282);
                                sb.Remove(sb.Length - 2, 2);
                                sb.Append(emotionText);
                            }
                        }
                    }
                }
            }

            String result = sb.ToString();
            result = result.Remove(0, regionStart);
            // Removes the break strings GetTextEmotion inserted, so the returned text has no
            // layout artifacts.
            result = result.Replace(StringResources.TqyD7f2sA4(162), "");
            return result;
        }

        /// <summary>
        /// Returns true when first comes after second in reading order: lower on screen, or on the
        /// same line and further right. With lineHeight 20, first (50,100) and second (30,110)
        /// count as one line, and 50 &gt; 30 gives true.
        /// </summary>
        private bool IsUpper(CPF.Drawing.Point first, CPF.Drawing.Point second, int lineHeight)
        {
            bool ret = false;
            if (first.Y > second.Y)
            {
                ret = true;
            }
            else if (first.Y + lineHeight < second.Y)
            {
                ret = false;
            }
            else//保证俩点在同一行上（或许部分重叠）
            {
                ret = false;
                if (first.X > second.X)
                    ret = true;
            }

            return ret;
        }

        #endregion


        /// <summary>
        /// Returns false if either map is null, even when both are null. One reference is equal to
        /// itself; otherwise every key must exist in b with an equal value, so {1:5} versus {1:6}
        /// is false.
        /// </summary>
        public static bool AreEmotionMapsEqual(Dictionary<uint, uint> a, Dictionary<uint, uint> b)
        {
            if (a == null || b == null)
                return false;
            if (a == b)
                return true;
            if (a.Count != b.Count)
                return false;

            foreach (var item in a)
            {
                if (!b.ContainsKey(item.Key))
                    return false;
                if (!b[item.Key].Equals(item.Value))
                    return false;
            }
            return true;
        }

        private MappingRecord GetTextEmotion(int fontSize, double lineRectWidth, string text, Dictionary<uint, uint> emotions, int lineSpace)
        {
            lineRectWidth = fontSize + 3;
            // A cache hit is reused as follows. An empty but non-null emotion map returns the
            // stored record immediately. Otherwise lineSpace, the current TextFontName, fontSize
            // and the emotion map must all match.
            MappingRecord item = this.textEmotionCache.Get(text);
            if (item != null)
            {
                if ((emotions != null) && (emotions.Count == 0))
                {
                    return item;
                }
                if ((((item.GetVersion() == lineSpace) && (item.GetSource() == Telrorix.ChatRendering.RenderSettings.TextFontName)) && (item.GetFontSize() == fontSize)))
                {
                    // A null emotion map never matches here, so it always leads to a rebuild.
                    bool sameEmotions = AreEmotionMapsEqual(emotions, item.GetCodeMap());
                    if (sameEmotions)
                    {
                        return item;
                    }
                }
            }
            // With no emotions, the builder still holds the original text and the record maps
            // nothing.
            System.Text.StringBuilder builder = new System.Text.StringBuilder(text);
            Dictionary<uint, uint> emotionCopy = new Dictionary<uint, uint>();
            Dictionary<uint, uint> placedEmotions = new Dictionary<uint, uint>();
            int length = text.Length;
            if (emotions != null)
            {
                List<uint> positions = new List<uint>();
                foreach (uint key in emotions.Keys)
                {
                    Dictionary<uint, uint>.KeyCollection keys = emotions.Keys;
                    emotionCopy.Add(key, emotions[key]);
                    positions.Add(key);
                }
                if (emotionCopy.Count > 0)
                {
                    builder.Length = 0;
                    // Each emotion appends the text between the previous emotion's index + 1 and
                    // its own index, so the source character at each emotion index is dropped.
                    // Each key must be at most text.Length or Substring throws
                    // ArgumentOutOfRangeException.
                    positions.Sort((first, second) => first.CompareTo(second));
                    for (int i = 0; i < emotionCopy.Keys.Count; i++)
                    {
                        uint startIndex = (i == 0) ? 0 : (positions[i - 1] + 1);
                        uint count = positions[i] - startIndex;
                        String segment = text.Substring((int)startIndex, (int)count);
                        builder.Append(segment);
                        // If the slot would push the layout to a new line, the break string is
                        // inserted before the slot.
                        bool lineBreak = this.NeedsLineBreak(Telrorix.ChatRendering.RenderSettings.TextFontName, fontSize, builder.ToString(), lineSpace, lineRectWidth);
                        if (lineBreak)
                        {
                            builder.Append(StringResources.TqyD7f2sA4(162));
                        }
                        builder.Append(this.emotionPlaceholder + StringResources.TqyD7f2sA4(336));
                        uint emotionCode = emotionCopy[positions[i]];
                        // The key is the slot's first index. For text "ab#cd" with an emotion at
                        // 2, appending "ab" and the slot gives length 4, so the key is 2.
                        int position = builder.ToString().Length - 2;
                        placedEmotions.Add((uint)position, emotionCode);
                        // After the last emotion the rest of the text is appended. An emotion on
                        // the final character leaves nothing to append.
                        if (i == (positions.Count - 1))
                        {
                            uint index = positions[positions.Count - 1];
                            if (index < text.Length)
                            {
                                String rest = text.Substring((int)(index + 1), (int)((text.Length - index) - 1L));
                                if (index < (text.Length - 1))
                                {
                                    builder.Append(rest);
                                }
                            }
                        }
                    }
                }
            }
            String renderText = builder.ToString();
            int renderLength = renderText.Length;
            // Stores the source key, the original emotions, the render string, the slot map,
            // lineSpace as the version, the current font name and fontSize: the same fields the
            // cache-hit check compares.
            item = new MappingRecord(text, emotions, renderText, placedEmotions, lineSpace, Telrorix.ChatRendering.RenderSettings.TextFontName, fontSize);
            this.textEmotionCache.Add(text, item);
            return item;
        }

        /// <summary>
        /// Binary search for the character index under the mouse point within [regionStart,
        /// regionEnd], measuring growing prefixes of text from start.
        /// </summary>
        private int FindCharIndex(string text, CPF.Drawing.Point start, CPF.Drawing.Point mouse, bool reverse, ref int regionStart, ref int regionEnd, CPF.Drawing.Font font, int lineSpace)
        {
            int lineHeight = (int)font.DefaultLineHeight;
            CPF.Drawing.Rect textRect = TextMeasurer.MeasureTextBounds(text, font, lineSpace);
            CPF.Drawing.Point textOrigin = new CPF.Drawing.Point(textRect.X, textRect.Y);
            textOrigin.Offset(start.X, start.Y);
            textRect.X = textOrigin.X;
            textRect.Y = textOrigin.Y;

            bool afterText;
            // Returns regionEnd when the point lies within or more than a line below the measured
            // text rectangle, or lies right of its left edge and not above its top.
            if (textRect.Contains(mouse) || textRect.Y + lineHeight < mouse.Y)
                afterText = true;
            else if (textRect.X < mouse.X)
                afterText = textRect.Y <= mouse.Y;
            else
                afterText = false;

            if (afterText)
                return regionEnd;

            // When the range is one character wide, a reverse search takes the lower end's
            // neighbour regionEnd - 1 and a forward search takes regionStart.
            if (regionEnd - regionStart == 1 || regionStart - regionEnd == 1)
                return reverse ? regionEnd - 1 : regionStart;

            int middle = regionStart + (regionEnd - regionStart) / 2;
            CPF.Drawing.Rect middleRect = TextMeasurer.MeasureTextBounds(text.Substring(0, middle), font, lineSpace);
            CPF.Drawing.Point middleOrigin = new CPF.Drawing.Point(middleRect.X, middleRect.Y);
            middleOrigin.Offset(start.X, start.Y);
            middleRect.X = middleOrigin.X;
            middleRect.Y = middleOrigin.Y;
            // The probe is the horizontal middle of the prefix bounds at their top. For range
            // 0..10, the prefix is text[0..5).
            CPF.Drawing.Point center = new CPF.Drawing.Point((middleRect.Right - middleRect.Left) / 2f + middleRect.Left, middleRect.Y);

            // If the probe comes after the mouse, the search narrows to the left half with reverse
            // false; otherwise it takes the right half with reverse true.
            if (IsUpper(center, mouse, lineHeight))
                return this.FindCharIndex(text, start, mouse, false, ref regionStart, ref middle, font, lineSpace);
            return this.FindCharIndex(text, start, mouse, true, ref middle, ref regionEnd, font, lineSpace);
        }

        /// <summary>
        /// The caller's lineSpace arrives as maxWidth and is passed to both measurements.
        /// </summary>
        private bool NeedsLineBreak(string fontFamilyName, int fontSize, string text, int maxWidth, double lineRectWidth)
        {
            CPF.Drawing.Rect textBounds = TextMeasurer.MeasureTextBounds(text, this.GetFont(fontSize, null), maxWidth);
            CPF.Drawing.Rect withEmotionBounds = TextMeasurer.MeasureTextBounds(text + this.emotionPlaceholder + StringResources.TqyD7f2sA4(336) + this.emotionPlaceholder, this.GetFont(fontSize, null), maxWidth);
            // Any change in bounds Y once the slot text is appended is taken to mean the slot
            // would wrap.
            return textBounds.Y - withEmotionBounds.Y != 0f;
        }

    }
}
