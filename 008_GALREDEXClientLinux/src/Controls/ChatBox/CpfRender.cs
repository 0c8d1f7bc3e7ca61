/*
 * Draws chat message content onto a CPF DrawingContext, converting System.Drawing colors, points
 * and rectangles into CPF types. A context must be supplied through SetDrawingContext first; until
 * then, the methods that check for it do nothing or return a zero size. Text that mixes words and
 * emotion images first goes through GetContentStr4Draw. It builds a display string where each
 * emotion occupies the two-character placeholder "!木", and caches it per source string. Measuring,
 * drawing and selection all work on that same display string, so their positions agree. Brushes
 * are cached in static managers shared by every instance, and fonts are cached per instance by
 * size.
 */
using CPF.Drawing;
using ESBasic.ObjectManagement.Managers;
using Telrorix.ChatRendering;
using Mapping.Records;
using TextMeasurement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GALREDEX.ClientLinux.Controls.ChatBox
{
    internal class CpfRender:ISysRender
    {
        /// <summary>
        /// Brush cache keyed by the System.Drawing color; being static, one brush per color is
        /// shared by all renderer instances.
        /// </summary>
        private static ObjectManager<System.Drawing.Color, SolidColorBrush> BrushManager = new ObjectManager<System.Drawing.Color, SolidColorBrush>();
        /// <summary>
        /// Separate cache for selection brushes, keyed by the requested color even though the
        /// stored brush has its alpha replaced, so it cannot share entries with BrushManager.
        /// </summary>
        private static ObjectManager<System.Drawing.Color, SolidColorBrush> BrushManagerSelect = new ObjectManager<System.Drawing.Color, SolidColorBrush>();

        /// <summary>
        /// Emotion images by code; RenderTextEmotion indexes this map directly, so a code missing
        /// from it throws KeyNotFoundException while drawing.
        /// </summary>
        private Dictionary<int, CPF.Drawing.Image> emotionList;

        /// <summary>
        /// First character of every emotion placeholder "!木"; RenderTextEmotionSelected recognises
        /// placeholders by a literal '!', so that check must change together with this value.
        /// </summary>
        private string placeHolder = "!";

        public CpfRender(Dictionary<int, object> dic)
        {
            // Copies the caller's entries into a new dictionary, casting each value to a CPF
            // Image; a value of another type throws InvalidCastException during construction.
            Dictionary<int, CPF.Drawing.Image> emotionList = new Dictionary<int, CPF.Drawing.Image>();
            foreach (KeyValuePair<int, object> kvp in dic)
            {
                emotionList.Add(kvp.Key,(CPF.Drawing.Image)kvp.Value);
            }
            this.emotionList = emotionList;
        }

        private DrawingContext drawingContext;

        /// <summary>
        /// Stores the context used by every later draw and measure call; the cast throws if the
        /// object is not a CPF DrawingContext.
        /// </summary>
        public void SetDrawingContext(object _drawingContext)
        {
            this.drawingContext = (DrawingContext)_drawingContext;
            // Antialiasing is set on the context as a whole, not per shape, so arcs, ellipses and
            // paths drawn below are all smoothed.
            this.drawingContext.AntialiasMode = AntialiasMode.AntiAlias;
        }

        public void SetComputeGraphics(object _computeGraphics)
        {
        }

        private CPF.Drawing.SolidColorBrush GetSolidColorBrush(System.Drawing.Color color)
        {
            // Returns the cached brush for the color, creating one on first use with the same
            // alpha, red, green and blue; the null check depends on Get yielding null for an
            // unknown key.
            CPF.Drawing.SolidColorBrush brush = BrushManager.Get(color);
            if (brush == null)
            {
                brush = new CPF.Drawing.SolidColorBrush(CPF.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
                BrushManager.Add(color, brush);
            }
            return brush;
        }

        private CPF.Drawing.SolidColorBrush GetSolidColorBrush4Select(System.Drawing.Color color)
        {
            CPF.Drawing.SolidColorBrush brush = BrushManagerSelect.Get(color);
            if (brush == null)
            {
                // Keeps the color's red, green and blue but forces alpha to 66 of 255, about 26%
                // opacity, so the highlight is translucent whatever alpha the caller passes.
                brush = new CPF.Drawing.SolidColorBrush(CPF.Drawing.Color.FromArgb(66, color.R, color.G, color.B));
                BrushManagerSelect.Add(color, brush);
            }
            return brush;
        }

        /// <summary>
        /// Per-instance font cache keyed only by size; the family is checked on each read below.
        /// </summary>
        private ObjectManager<int, CPF.Drawing.Font> fontManager = new ObjectManager<int, CPF.Drawing.Font>();
        private CPF.Drawing.Font GetFont(int fontSize, string fontName = null)
        {
            if (fontName == null)
            {
                fontName = RenderSettings.TextFontName;
            }
            var font = this.fontManager.Get(fontSize);
            // The cached entry is rebuilt when its FontSize is 0 or its family differs from
            // fontName, so alternating families at one size keep replacing the same entry.
            if (font.FontSize == 0 || font.FontFamily != fontName)
            {
                font = new CPF.Drawing.Font(fontName, fontSize);
                this.fontManager.Add(fontSize, font);
            }
            return font;
        }

        public void DrawString(System.Drawing.Color color, System.Drawing.Point position, string str, int fontSize, int maxTextWidth = 0, string fontName = null)
        {
            if (this.drawingContext == null) return;
            // A non-positive width is treated as no limit and replaced by 10000 units, so lines
            // are not wrapped in practice.
            if (maxTextWidth <= 0) maxTextWidth = 10000;
            if (fontName == null) fontName = RenderSettings.TextFontName;
            CPF.Drawing.SolidColorBrush brush = GetSolidColorBrush(color);
            // Text is left-aligned, wrapped at maxTextWidth, with no height limit and no trimming.
            this.drawingContext.DrawString(new CPF.Drawing.Point(position.X, position.Y), brush, str, GetFont(fontSize, fontName), TextAlignment.Left, maxTextWidth, default(TextDecoration), float.MaxValue, TextTrimming.None);
        }

        public void DrawImage(object image, System.Drawing.Rectangle rectangle)
        {
            // Converts to a CPF Rect and defers to the overload below, which performs the null
            // checks.
            Rect rect = new Rect(rectangle.X,rectangle.Y,rectangle.Width,rectangle.Height);
            DrawImage(image, rect);
        }

        public void DrawImage(object image, Rect rectangle)
        {
            CPF.Drawing.Image cimage = image as CPF.Drawing.Image;
            if (this.drawingContext == null || cimage == null) return;
            // The whole image is the source rectangle, so it is scaled to fill the target at full
            // opacity; a null context or a non-Image object draws nothing.
            this.drawingContext.DrawImage(cimage, rectangle, new Rect(0, 0,cimage.Width,cimage.Height), 1f);
        }

        public void FillEllipse(System.Drawing.Color color, System.Drawing.Point center, int radiusX, int radiusY)
        {
            if (this.drawingContext == null) return;
            CPF.Drawing.SolidColorBrush brush = GetSolidColorBrush(color);
            // radiusX and radiusY are radii around center, not a bounding box size.
            this.drawingContext.FillEllipse(brush, new CPF.Drawing.Point(center.X, center.Y), radiusX, radiusY);
        }

        public void FillRectangle(System.Drawing.Color color, System.Drawing.Rectangle rectangle)
        {
            if (this.drawingContext == null) return;
            CPF.Drawing.SolidColorBrush brush = GetSolidColorBrush(color);
            this.drawingContext.FillRectangle(brush, new CPF.Drawing.Rect(rectangle.X,rectangle.Y,rectangle.Width,rectangle.Height));
        }

        public void FillTriangle(System.Drawing.Color color, System.Drawing.Point pt1, System.Drawing.Point pt2, System.Drawing.Point pt3)
        {
            if (this.drawingContext == null) return;
            CPF.Drawing.PathGeometry geometry = new CPF.Drawing.PathGeometry();
            geometry.BeginFigure(pt1.X,pt1.Y);
            geometry.LineTo(pt2.X,pt2.Y);
            geometry.LineTo(pt3.X,pt3.Y);
            // Closing the figure adds the edge from pt3 back to pt1 before the triangle is filled.
            geometry.EndFigure(true);
            this.drawingContext.FillPath(GetSolidColorBrush(color), geometry);
        }

        public void DrawArc(System.Drawing.Color color, int radius, System.Drawing.Point start, System.Drawing.Point end, bool clockwise)
        {
            if (this.drawingContext == null) return;
            CPF.Drawing.PathGeometry geometry = new CPF.Drawing.PathGeometry();
            geometry.BeginFigure(start.X, start.Y);
            // The arc goes from start to end with both radii equal to radius and no rotation;
            // clockwise chooses the sweep direction, and the outline is stroked 2 units wide.
            geometry.ArcTo(new CPF.Drawing.Point(end.X,end.Y),new CPF.Drawing.Size(radius,radius),0, clockwise, false);
            this.drawingContext.DrawPath(GetSolidColorBrush(color), new CPF.Drawing.Stroke(2), geometry);
        }

        public void FillArc(System.Drawing.Color color, int radius, System.Drawing.Point center, System.Drawing.Point start, System.Drawing.Point end, bool clockwise)
        {
            if (this.drawingContext == null) return;
            CPF.Drawing.PathGeometry geometry = new CPF.Drawing.PathGeometry();
            // Builds a pie slice: a line from center to start, the arc to end, then the figure is
            // closed back to center before filling.
            geometry.BeginFigure(center.X, center.Y);
            geometry.LineTo(start.X, start.Y);
            geometry.ArcTo(new CPF.Drawing.Point(end.X, end.Y), new CPF.Drawing.Size(radius,radius),0,clockwise,false);
            geometry.EndFigure(true);
            this.drawingContext.FillPath(GetSolidColorBrush(color), geometry);
        }

        public System.Drawing.Size ComputeStringRenderSize(string str, int fontSize)
        {
            // A null context or empty string measures as 0 by 0; fractional sizes are truncated by
            // the int cast, so 12.8 becomes 12.
            if (this.drawingContext == null || string.IsNullOrEmpty(str)) return new System.Drawing.Size(0, 0);
            var font = GetFont(fontSize);
            var size = this.drawingContext.DrawingFactory.MeasureString(str,font);
            return new System.Drawing.Size((Int32)size.Width,(Int32)size.Height);
        }

        public System.Drawing.Size ComputeStringRenderSize(string str, int fontSize, int maxWidth)
        {
            if (this.drawingContext == null || string.IsNullOrEmpty(str))
                return new System.Drawing.Size(0, 0);
            var font = GetFont(fontSize);
            // Same as the overload above but wrapped at maxWidth, so the height grows with the
            // number of wrapped lines.
            var size = this.drawingContext.DrawingFactory.MeasureString(str, font, maxWidth);
            return new System.Drawing.Size((int)size.Width, (int)size.Height);
        }

        public System.Drawing.Size ComputeTextEmotionRenderSize(string fontName, int fontSize, System.Drawing.Size emotionSize, int maxTextWidth, string contentStr, Dictionary<uint, uint> emotionDic)
        {
            // Measures the display string rather than contentStr, so the size includes the
            // placeholder characters and the line feeds inserted before emotions, matching what
            // RenderTextEmotion draws.
            MappingRecord renderModel = GetContentStr4Draw(fontSize, emotionSize.Width, contentStr, emotionDic, maxTextWidth);
            System.Drawing.Size size = this.ComputeStringRenderSize(renderModel.GetPrefix(), fontSize, maxTextWidth);
            return size;
        }

        public void RenderTextEmotion(System.Drawing.Color backgroundColor, System.Drawing.Color color, System.Drawing.Point position, string fontName, int fontSize, System.Drawing.Size emotionSize, int maxTextWidth, string contentStr, Dictionary<UInt32, UInt32> imageDic)
        {
            var initialPoint = new CPF.Drawing.Point(position.X, position.Y);
            // Emotions are drawn as squares of fontSize + 3, e.g. 17 by 17 for size 14, which is
            // also the width GetContentStr4Draw uses.
            var emSize = new CPF.Drawing.Size(fontSize+3, fontSize+3);

            {

                // Without emotions the raw text is drawn as is and no display string is built.
                if (imageDic == null || imageDic.Count == 0)
                {
                    this.DrawString(color, position, contentStr, fontSize, maxTextWidth);
                    return;
                }
                else
                {
                    var brush = this.GetSolidColorBrush(color);
                    var brushBack = this.GetSolidColorBrush(backgroundColor);

                    //绘制含字符串由消息构成的StringBuilder
                    MappingRecord renderModel = GetContentStr4Draw(fontSize, emSize.Width, contentStr, imageDic, maxTextWidth);
                    string content = renderModel.GetPrefix();
                    int length = content.Length;
                    // The display string, placeholders included, is drawn first; each image is
                    // then painted over its placeholder.
                    this.DrawString(color, position, content, fontSize, maxTextWidth);
                    Dictionary<UInt32, UInt32> newImageDic = renderModel.GetAliasMap();
                    // Alias keys are indices of "!" in the display string; sorting them draws the
                    // emotions from first to last.
                    List<UInt32> keyList = new List<UInt32>(newImageDic.Keys);
                    keyList.Sort(delegate(UInt32 x, UInt32 y) { return x.CompareTo(y); });
                    var currentDrawPoint = new CPF.Drawing.Point(initialPoint.X, initialPoint.Y);
                    // previousKey is never advanced, so each pass takes the content from index 0
                    // up to its placeholder, e.g. for "ab!木c" with key 2 the text is "ab".
                    UInt32 previousKey = 0;
                    for (int i = 0; i < keyList.Count; i++)
                    {
                        uint offset = keyList[i] - previousKey;
                        string text = content.Substring((Int32)previousKey, (Int32)offset);
                        // The end of that prefix, shifted by the centering offset below, becomes
                        // the emotion's drawing position.
                        currentDrawPoint = ComputeText(initialPoint, text, fontSize, maxTextWidth);
                        float emotionOffsetX = GetEmotionOffsetX(emSize.Width, fontSize);
                        currentDrawPoint.X += emotionOffsetX;
                        // The code stored for the placeholder selects the image; the prefix is
                        // passed so DrawEmotion can see whether it ends in a line feed.
                        DrawEmotion(initialPoint, emotionList[(Int32)newImageDic[keyList[i]]], currentDrawPoint, emSize, fontSize, text, brushBack);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// 计算初始点后面添加文字后最佳的表情位置
        /// </summary>
        /// <param name="initialPoint">绘图初始点</param>
        /// <param name="str">添加的字符串</param>
        /// <returns></returns>
        private CPF.Drawing.Point ComputeText(CPF.Drawing.Point initialPoint, string str, int emSize, double maxTextWidth)
        {
            //允许用空字符串计算初始点后出图所占的宽度
            if (string.IsNullOrEmpty(str))
            {
                // An empty prefix means the emotion starts the content, so the origin is returned,
                // moved down one unit.
                return new CPF.Drawing.Point(initialPoint.X, initialPoint.Y + 1);
            }
            // The value passed as emSize is used as the font size for measuring.
            return GetLastCharPositon(initialPoint, str, GetFont(emSize), (float)maxTextWidth);
        }

        public CPF.Drawing.Point GetLastCharPositon(CPF.Drawing.Point pt, string str, CPF.Drawing.Font font, float maxWidth)
        {
            // The measured bounds are relative to the text origin; offsetting their top-right
            // corner by pt gives drawing coordinates, e.g. right edge 40 at top 0 with pt (10, 5)
            // gives (50, 5).
            CPF.Drawing.Rect rect = TextMeasurer.MeasureTextBounds(str, font, maxWidth);
            CPF.Drawing.Point topRight = rect.TopRight;
            topRight.Offset(pt.X, pt.Y);
            return topRight;
        }

        /// <summary>
        /// 绘制被选中的区域
        /// </summary>
        /// <param name="color"></param>
        /// <param name="position"></param>
        /// <param name="fontName"></param>
        /// <param name="fontSize"></param>
        /// <param name="emotionSize"></param>
        /// <param name="maxTextWidth"></param>
        /// <param name="contentStr"></param>
        /// <param name="imageDic"></param>
        /// <param name="selectionStart"></param>
        /// <param name="selectionEnd"></param>
        /// <param name="colorSelectionBack"></param>
        /// <returns></returns>
        public string RenderTextEmotionSelected(System.Drawing.Color color, System.Drawing.Point position, string fontName, int fontSize, System.Drawing.Size emotionSize, int maxTextWidth, string contentStr, Dictionary<UInt32, UInt32> imageDic, System.Drawing.Point selectionStart, System.Drawing.Point selectionEnd, System.Drawing.Color colorSelectionBack)
        {
            // Turns two selection points into a character range of the display string, paints the
            // highlight over that range and returns the selected text with each emotion written as
            // its bracketed code.
            var font = GetFont(fontSize);
            // The line height decides in ExistLeft whether two points count as being on the same
            // line.
            int lineHeigth = (int)font.DefaultLineHeight;
            var initialPoint = new CPF.Drawing.Point(position.X, position.Y);
            var startPoint = new CPF.Drawing.Point(selectionStart.X, selectionStart.Y);
            var endPoint = new CPF.Drawing.Point(selectionEnd.X, selectionEnd.Y);

            MappingRecord renderModel = GetContentStr4Draw(fontSize, emotionSize.Width, contentStr, imageDic, maxTextWidth);
            string content = renderModel.GetPrefix();

            // Equal start and end points mean nothing is selected, so no highlight is drawn and an
            // empty string is returned.
            if (startPoint.Equals(endPoint))
            {
                return "";
            }
            int startIndex = 0;
            int endIndex = content.Length;
            int tempVariable = -1;
            // True when the end point is neither above nor left of the start point, i.e. a forward
            // drag; it is passed as the search direction for both lookups.
            bool flagEndPointBiggerStartPoint = !this.ExistLeft(startPoint, endPoint, lineHeigth);
            CPF.Drawing.Point pointRight = GetLastCharPositon(initialPoint, content, font, maxTextWidth);
            // A start point that is not before the end of the measured text lies past it, so the
            // start index becomes the full length.
            if (!this.ExistLeft(pointRight, startPoint, lineHeigth))
            {
                tempVariable = content.Length;
            }
            // A start point above the origin, or left of it on its line, maps to index 0; because
            // this check runs second, it wins when both tests hold.
            if (this.ExistLeft(initialPoint, startPoint, lineHeigth))
            {
                tempVariable = 0;
            }
            if (tempVariable == -1)
            {
                // Otherwise, bisection over the whole display string finds the start index.
                // GetCharIndex never assigns its ref range, so the end lookup below searches the
                // same full range.
                tempVariable = GetCharIndex(content, initialPoint, startPoint, flagEndPointBiggerStartPoint, ref startIndex, ref endIndex, font, maxTextWidth);
            }
            int otherIndex = GetCharIndex(content, initialPoint, endPoint, flagEndPointBiggerStartPoint, ref startIndex, ref endIndex, font, maxTextWidth);
            // Ordering the two indices makes a backward drag select the same range as a forward
            // one.
            if (tempVariable < otherIndex)
            {
                startIndex = tempVariable;
                endIndex = otherIndex;
            }
            else
            {
                startIndex = otherIndex;
                endIndex = tempVariable;
            }
            Dictionary<UInt32, UInt32> newImageDic = renderModel.GetAliasMap();
            var keyCollection = newImageDic.Keys;
            bool isStartIndexLocationFind = false;
            bool isEndIndexLocationFind = false;
            // Widens the range so it never splits a placeholder. A start at k + 1, between "!" and
            // "木", moves back to k, and an end at k + 1 moves on to k + 2. For example, with a
            // placeholder at 5, the range 6..9 becomes 5..9 and 2..6 becomes 2..7.
            foreach (UInt32 keyInNewImageDic in keyCollection)
            {
                if (keyInNewImageDic < startIndex && startIndex < (keyInNewImageDic + 2))
                {
                    if (!isStartIndexLocationFind)
                    {
                        startIndex = (Int32)keyInNewImageDic;
                        isStartIndexLocationFind = true;
                    }
                }
                if (keyInNewImageDic < endIndex && endIndex < (keyInNewImageDic + 2))
                {
                    if (!isEndIndexLocationFind)
                    {
                        endIndex = (Int32)keyInNewImageDic + 2;
                        isEndIndexLocationFind = true;
                    }
                }
            }
            SolidColorBrush brush4Select = this.GetSolidColorBrush4Select(colorSelectionBack);
            // Highlight rectangles come from laying out the characters in [startIndex, endIndex);
            // each is filled with the translucent selection brush.
            var regions = TextMeasurer.LayoutCharBounds(content, initialPoint, font, maxTextWidth, startIndex, endIndex);
            var listRegions = regions.GetAll();
            foreach (var rect in listRegions)
            {
                this.drawingContext.FillRectangle(brush4Select, rect);
            }
            var tempRenderTextString = new System.Text.StringBuilder();
            // Copies characters only up to endIndex, keeping the prefix before startIndex
            // unchanged so its length can be cut off afterwards.
            for (int i = 0; i < content.Length; i++)
            {
                if (i >= endIndex)
                {
                    break;
                }
                tempRenderTextString.Append(content[i].ToString());
                if (i >= startIndex && i < endIndex)
                {
                    // On reaching the "木" of a selected placeholder whose "!" is an alias key, the
                    // two copied characters are replaced by the code padded to three digits in
                    // brackets; code 7 becomes "[007]".
                    if (content[i] == '木' && i - 1 >= 0)
                    {
                        if (content[i - 1] == '!' && newImageDic.ContainsKey((UInt32)(i - 1)))
                        {
                            var code = newImageDic[(uint)(i - 1)];
                            string sCode = "[" + code.ToString().PadLeft(3, '0') + "]";
                            tempRenderTextString.Remove(tempRenderTextString.Length - 2, 2);
                            tempRenderTextString.Append(sCode);
                        }
                    }
                }
            }
            // Since the start was moved off any "木", no replacement happens before startIndex, so
            // removing startIndex characters drops exactly the unselected prefix.
            var selectedStr = tempRenderTextString.ToString().Remove(0, startIndex);    //被选中的字符串
            // Every line feed is removed, including those inserted before emotions, so the
            // returned text carries no layout breaks.
            selectedStr = selectedStr.Replace("\n", "");
            return selectedStr;
        }
        /// <summary>
        /// 比较两个字典是否含有相同的对应关系
        /// </summary>
        /// <param name="sourceDictionary"></param>
        /// <param name="targetDictionary"></param>
        /// <returns></returns>
        public static bool EqualDictionary(Dictionary<uint,uint> sourceDictionary,Dictionary<uint,uint> targetDictionary)
        {
            // Either map being null counts as unequal, even when both are null, so a null code map
            // never matches a cached record. The same reference is equal; otherwise the counts and
            // every key's value must match.
            if (sourceDictionary == null || targetDictionary == null)
            {
                return false;
            }
            if (sourceDictionary == targetDictionary)
            {
                return true;
            }
            if (sourceDictionary.Count != targetDictionary.Count)
            {
                return false;
            }
            
            foreach (KeyValuePair<uint, uint> kvp in sourceDictionary)
            {
                if (!targetDictionary.ContainsKey(kvp.Key))
                {
                    return false;
                }
                if (!targetDictionary[kvp.Key].Equals(kvp.Value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 根据生成正确字符串
        /// </summary>
        /// <param name="fontSize"></param>
        /// <param name="emotionWidth"></param>
        /// <param name="contentStr"></param>
        /// <param name="imageDic"></param>
        /// <param name="maxWidth"></param>
        /// <returns></returns>
        private MappingRecord GetContentStr4Draw(int fontSize, double emotionWidth, string contentStr, Dictionary<UInt32, UInt32> imageDic, int maxWidth)
        {
            // The emotion width is always fontSize + 3 here, whatever is passed, matching the
            // square RenderTextEmotion draws.
            emotionWidth = fontSize + 3;
            // The cache is keyed by source text alone. A non-null but empty imageDic returns any
            // cached record without checking width, font or size. Otherwise, a record is reused
            // only when maxWidth equals GetVersion, the current font name equals GetSource, the
            // size matches and imageDic equals GetCodeMap.
            MappingRecord renderModel = this.renderModelManager.Get(contentStr);
            if (renderModel != null)
            {
                 if(imageDic != null && imageDic.Count == 0)
                 {
                    return renderModel;
                 }
                 else if (maxWidth == renderModel.GetVersion() && renderModel.GetSource() == Telrorix.ChatRendering.RenderSettings.TextFontName && renderModel.GetFontSize() == fontSize)
                 {
                     bool equal = EqualDictionary(imageDic, renderModel.GetCodeMap());
                     if(equal)
                     {
                         return renderModel;
                     }
                 }
            }

            // When there are no emotions, sb stays a copy of contentStr, so the display string
            // equals the source text and the alias map is empty.
            StringBuilder sb = new StringBuilder(contentStr);
            Dictionary<UInt32, UInt32> initialIndexImageDic = new Dictionary<uint, uint>();
            Dictionary<UInt32, UInt32> indexImageDic = new Dictionary<uint, uint>();
            int initialLen = contentStr.Length;
            if (imageDic != null)
            {
                // The keys are positions of characters in contentStr that stand for emotions, and
                // the values are emotion codes.
                List<UInt32> keys = new List<uint>();
                foreach (UInt32 oUINT32 in imageDic.Keys)
                {
                    Dictionary<UInt32, UInt32>.KeyCollection Keys = imageDic.Keys;
                    initialIndexImageDic.Add(oUINT32, imageDic[oUINT32]);
                    keys.Add(oUINT32);
                }
                if (initialIndexImageDic.Count > 0)
                {
                    sb.Length = 0;
                    // Sorting lets the loop walk the source left to right; the character at each
                    // key is skipped and replaced by the placeholder.
                    keys.Sort(delegate(UInt32 x, UInt32 y) { return x.CompareTo(y); });
                    for (int i = 0; i < initialIndexImageDic.Keys.Count; i++)
                    {
                        // Takes the text between the previous key and this one, exclusive of both;
                        // with keys 2 and 5, the passes copy characters 0-1 and then 3-4.
                        uint start = i == 0 ? 0 : keys[i - 1] + 1;
                        uint offset = keys[i] - start;
                        string frontString = contentStr.Substring((Int32)start, (Int32)offset);
                        sb.Append(frontString);
                        // If appending the placeholder would move it onto a new line, a "\n" is
                        // inserted first. The emotion then starts the next line, and DrawEmotion
                        // sees the prefix ending in "\n".
                        bool isLineFeed = IsLineFeed(Telrorix.ChatRendering.RenderSettings.TextFontName, fontSize, sb.ToString(), maxWidth, emotionWidth);
                        if (isLineFeed)
                        {
                            sb.Append("\n");
                        }
                        sb.Append(placeHolder + "木");
                        uint iOUINT32 = initialIndexImageDic[keys[i]];
                        // The index of "!" in the display string becomes the alias key for this
                        // emotion's code.
                        Int32 iINt32 = sb.ToString().Length - 2;

                        indexImageDic.Add((uint)iINt32, iOUINT32);
                        // After the last emotion, the rest of the source following its key is
                        // appended; "ab#c" with key 2 gives "ab!木c" with the alias key 2.
                        if (i == keys.Count - 1)
                        {
                            uint endIndex = keys[keys.Count - 1];
                            if (endIndex < contentStr.Length)
                            {
                                string endString = contentStr.Substring((Int32)(endIndex + 1), (Int32)(contentStr.Length - endIndex - 1));
                                if (endIndex < contentStr.Length - 1)
                                {
                                    sb.Append(endString);
                                }
                            }
                        }
                    }
                }
            }
            

            string str = sb.ToString();
            int lenStr =str.Length;
            // The record is built from the source text, code map, display string, alias map,
            // width, current font name and size, and is stored under the source text.
            renderModel = new MappingRecord(contentStr, imageDic, str, indexImageDic, maxWidth,Telrorix.ChatRendering.RenderSettings.TextFontName,fontSize);
            this.renderModelManager.Add(contentStr, renderModel);
            return renderModel;
        }

        private ObjectManager<string, MappingRecord> renderModelManager = new ObjectManager<string, MappingRecord>();


        /// <summary>
        /// 查找指定点击点所在的字符索引
        /// </summary>
        /// <param name="text">待测试字符串</param>
        /// <param name="initialPoint">绘图原点</param>
        /// <param name="point">判定点</param>
        /// <param name="goToRight">字符绘图方向是否是从左到右，false则方向是从右到左</param>
        /// <param name="startIndex">搜索的区间起始索引</param>
        /// <param name="endIndex">搜索的区间终结索引</param>
        /// <param name="font">绘图字体</param>
        /// <param name="maxWidth">绘图所允许的最大宽度</param>
        /// <returns>在区间[startIndex,endIndex)中最接近判定的字符索引</returns>
        private int GetCharIndex(string text, CPF.Drawing.Point initialPoint, CPF.Drawing.Point point, bool goToRight, ref int startIndex, ref int endIndex, CPF.Drawing.Font font, int maxWidth)
        {
            // Bisects the range [startIndex, endIndex) by measuring text prefixes, comparing the
            // point with the middle of each prefix's bounds until one character remains.
            int lineHeigth = (int)font.DefaultLineHeight;
            CPF.Drawing.Rect drawRect = TextMeasurer.MeasureTextBounds(text, font, maxWidth);
            var offset = new CPF.Drawing.Point(drawRect.X, drawRect.Y);
            offset.Offset(initialPoint.X, initialPoint.Y);
            drawRect.X = offset.X;
            drawRect.Y = offset.Y;
            // && binds tighter than ||. So endIndex is returned when the point is outside the
            // bounds and more than one line below their top, or when it is right of the bounds'
            // left edge and not above their top.
            if (!drawRect.Contains(point) && (drawRect.Y + lineHeigth < point.Y) || (drawRect.X < point.X && drawRect.Y <= point.Y))
            {
                return endIndex;
            }
            else if (endIndex - startIndex == 1 || startIndex - endIndex == 1)
            {
                if (goToRight)
                {
                    return endIndex - 1;
                }
                else
                {
                    return startIndex;
                }
            }
            else
            {
                // Splits at the midpoint, e.g. range 0..10 measures the first 5 characters and
                // uses the horizontal middle of their bounds at the top as the test point.
                int offsetIndex = startIndex + (endIndex - startIndex) / 2;
                CPF.Drawing.Rect endRect = TextMeasurer.MeasureTextBounds(text.Substring(0, offsetIndex), font, maxWidth);
                offset = new CPF.Drawing.Point(endRect.X, endRect.Y);
                offset.Offset(initialPoint.X, initialPoint.Y);
                endRect.X = offset.X;
                endRect.Y = offset.Y;
                CPF.Drawing.Point pointTest = new CPF.Drawing.Point((endRect.Right - endRect.Left) / 2 + endRect.Left, endRect.Y);
                // A point left of or above the test point continues in the lower half as a
                // backward search; otherwise it continues in the upper half as a forward one.
                if (ExistLeft(pointTest, point, lineHeigth))
                {
                    return GetCharIndex(text, initialPoint, point, false, ref startIndex, ref offsetIndex, font, maxWidth);
                }
                else
                {
                    return GetCharIndex(text, initialPoint, point, true, ref offsetIndex, ref endIndex, font, maxWidth);
                }
            }
        }

        /// <summary>
        /// 判断测试点是否在基点的最左侧
        /// </summary>
        /// <param name="basePoint"></param>
        /// <param name="point"></param>
        /// <param name="lineHeigth"></param>
        /// <returns></returns>
        private bool ExistLeft(CPF.Drawing.Point basePoint, CPF.Drawing.Point point, int lineHeigth)
        {
            // Any point above basePoint counts as left, and one more than a line height below does
            // not; within that band the X values decide. With base (100, 50) and line height 20,
            // (80, 60) is left and (120, 75) is not.
            if (basePoint.Y > point.Y)
            {
                return true;
            }
            else if (basePoint.Y + lineHeigth < point.Y)
            {
                return false;
            }
            else if (basePoint.X > point.X)
            {
                return true;
            }
            return false;
        }

        private float GetEmotionOffsetX(float emotionWidth, int fontSize)
        {
            // Measures "!木!" and returns half the bounds' X minus half the emotion width; e.g. X
            // 20 and width 17 give 10 - 8.5 = 1.5.
            CPF.Drawing.Rect front = TextMeasurer.MeasureTextBounds(placeHolder + "木" + placeHolder, GetFont(fontSize), 188f);
            return front.X / 2f - emotionWidth / 2f;
        }

        private void DrawEmotion(CPF.Drawing.Point initialPoint, CPF.Drawing.Image emotionSource, CPF.Drawing.Point drawPos, CPF.Drawing.Size size, int fontSize, string content, CPF.Drawing.Brush brush)
        {
            bool isLineFeed = false;
            // A prefix ending in a line feed means a "\n" was inserted before this placeholder, so
            // the image moves to the start of the next line.
            if (content.EndsWith("\n"))
            {
                isLineFeed = true;
            }
            int lineHeight = (int)GetFont(fontSize).DefaultLineHeight;
            if (isLineFeed)
            {
                drawPos = new CPF.Drawing.Point(initialPoint.X, drawPos.Y + lineHeight);
            }
            var front = TextMeasurer.MeasureTextBounds(placeHolder + "木" + placeHolder, GetFont(fontSize), 199f);
            // The placeholder characters are covered with the background brush, using the measured
            // X of "!木!" as the width and fontSize + 3 as the height, before the image is drawn
            // over them at the same position.
            this.drawingContext.FillRectangle(brush, new CPF.Drawing.Rect(drawPos, new CPF.Drawing.Size((float)front.X, fontSize + 3)));
            this.DrawImage(emotionSource, new CPF.Drawing.Rect(drawPos, size));
        }

        private bool IsLineFeed(string fontName, int fontSize, string contentStr, int maxWidth, double emotionWidth)
        {
            // Measures the text with and without "!木!" appended at the wrap width; a change in the
            // bounds' Y is taken to mean the placeholder would wrap.
            CPF.Drawing.Rect front = TextMeasurer.MeasureTextBounds(contentStr, GetFont(fontSize), maxWidth);
            CPF.Drawing.Rect self = TextMeasurer.MeasureTextBounds(contentStr + placeHolder + "木" + placeHolder, GetFont(fontSize), maxWidth);
            return front.Y - self.Y != 0;
        }
    }
}
