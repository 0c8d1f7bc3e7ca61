/*
 * Holds one process-wide set of static rendering parameters: public fields that callers may set,
 * and internal fields that only this assembly can read or change. The TextFontSize property is the
 * one place where values are linked, because setting it rewrites the text, referenced-text,
 * small-text, emotion and padding sizes from a single number. GetTextBackColor and
 * GetTextFontColor choose between the paired colors for the user's own messages and for other
 * senders. Because every member is static, a change made at any time is seen by every later read.
 */
using System.Drawing;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 消息渲染设置。
    /// </summary>
    public class RenderSettings
    {
        /// <summary>
        /// Ttf 资源文件夹路径。
        /// </summary>
        public static string TtfResourceDirPath = "";

        internal static bool IsInitialized = true;

        internal static Size AvatarSize = new Size(32, 32);

        internal static int BorderWidth = 3;
        internal static int TextLineSpacing = 20;
        internal static int ReferencedTextLineSpacing = 20;
        internal static int ReferencedTextPadding = 10;

        internal static Color TextBorderColor = Color.Gray;
        internal static int ReferencedTextMargin = 16;
        internal static string ReferencedTextFontName = "微软雅黑";
        internal static int TextFontSizeBase = 15;
        internal static int MaxImageWidth = 180;
        internal static Color ImageBorderColor = Color.Black;
        internal static Color QuoteBorderColor = Color.Gray;
        internal static int SmallTextFontSize = 14;
        internal static int SmallEmotionSize = 12;
        internal static Size ThumbnailSize = new Size(52, 52);
        internal static Color ThumbnailBackColor = Color.FromArgb(255, 237, 237, 237);
        internal static Color ThumbnailBorderColor = Color.FromArgb(255, 255, 255, 255);
        internal static Color HoverBackColor = Color.FromArgb(255, 247, 247, 247);
        internal static Color SeparatorColor = Color.FromArgb(255, 247, 247, 247);
        internal static Color ButtonBorderColor = Color.FromArgb(255, 231, 231, 231);
        internal static Color ButtonBackColor = Color.FromArgb(255, 255, 255, 255);
        internal static Color ButtonHoverColor = Color.FromArgb(255, 242, 242, 242);
        internal static Color DisabledColor = Color.FromArgb(255, 178, 178, 178);
        internal static Color SuccessColor = Color.GreenYellow;

        /// <summary>
        /// 文字消息的背景色。
        /// </summary>
        public static Color TextBackColor4Me = Color.FromArgb(255, 42, 156, 255);

        /// <summary>
        /// 文字消息的背景色。
        /// </summary>
        public static Color TextBackColor = Color.White;

        /// <summary>
        /// 文字消息的表情尺寸。
        /// </summary>
        public static Size TextEmotionSize = new Size(18, 18);

        /// <summary>
        /// 文字消息的字体颜色。
        /// </summary>
        public static Color TextFontColor = Color.Black;

        /// <summary>
        /// 文字消息的字体颜色。
        /// </summary>
        public static Color TextFontColor4Me = Color.White;

        /// <summary>
        /// 文本消息的字体名称。
        /// </summary>
        public static string TextFontName = "微软雅黑";

        /// <summary>
        /// 文本消息的字体大小。
        /// </summary>
        public static int TextFontSize
        {
            get { return TextSize; }
            set
            {
                // This setter overwrites any values assigned directly to TextEmotionSize,
                // ReferencedTextFontSize or ReferencedTextEmotionSize, so direct assignments to
                // those only last if they come after setting TextFontSize.
                TextSize = value;
                // Integer arithmetic scales by 1.2 and truncates the result: size 15 gives 18,
                // size 20 gives 24, and size 11 gives 13.
                TextEmotionSize = new Size(TextSize * 6 / 5, TextSize * 6 / 5);

                // No lower bound is applied. With size 20 the referenced font becomes 16 and the
                // referenced emotion 24 - 6 = 18. With size 4 they become 0 and 4 - 6 = -2.
                ReferencedTextFontSize = TextSize - 4;
                ReferencedTextEmotionSize = new Size(TextSize * 6 / 5 - 6, TextSize * 6 / 5 - 6);

                // With size 20 the small text becomes 19, the small emotion 17, the padding 18 and
                // the base 20.
                SmallTextFontSize = TextSize - 1;
                SmallEmotionSize = TextSize - 3;
                TextPaddingSize = TextSize - 2;
                TextFontSizeBase = TextSize;
            }
        }

        /// <summary>
        /// Backing store for TextFontSize. Its default of 15 matches the defaults of the fields the
        /// setter derives (18, 11, 12, 14, 12, 13 and 15), so the initial state equals the state
        /// after setting TextFontSize to 15.
        /// </summary>
        private static int TextSize = 15;

        internal static Color MutedColor = Color.Gray;
        internal static int ShadowSize = 12;
        internal static Color PanelBackColor = Color.FromArgb(255, 237, 237, 237);
        internal static Color InputBackColor = Color.White;
        internal static Color HeaderFontColor = Color.Black;
        internal static Color LinkColor = Color.DarkBlue;
        internal static Color FocusBorderColor = Color.FromArgb(255, 211, 211, 211);
        internal static Color FocusColor = Color.Gray;
        internal static Color SelectionColor = Color.Blue;
        internal static Color OnlineStatusColor = Color.FromArgb(255, 78, 197, 32);
        internal static int TextPaddingSize = 13;
        /// <summary>
        /// The three-argument FromArgb sets alpha to 255, so this color is opaque, as is
        /// ReferencedTextFontColor.
        /// </summary>
        internal static Color WarningColor = Color.FromArgb(255, 201, 14);

        /// <summary>
        /// 引用消息的文字背景色。
        /// </summary>
        public static Color ReferencedTextBackColor = Color.LightSkyBlue;

        /// <summary>
        /// 引用消息的文字颜色。
        /// </summary>
        public static Color ReferencedTextFontColor = Color.FromArgb(58, 54, 53);

        /// <summary>
        /// 引用文本消息的字体大小。
        /// </summary>
        public static int ReferencedTextFontSize = 11;

        /// <summary>
        /// 引用文本消息的表情尺寸。
        /// </summary>
        public static Size ReferencedTextEmotionSize = new Size(12, 12);

        internal static int ReferencedImageMaxSize = 100;
        internal static Color ShadowColor = Color.Black;

        internal static Color GetTextBackColor(bool isMe)
        {
            // When isMe is true the own-message color is returned. When it is false the color for
            // other senders is returned.
            return isMe ? TextBackColor4Me : TextBackColor;
        }

        internal static Color GetTextFontColor(bool isMe)
        {
            return isMe ? TextFontColor4Me : TextFontColor;
        }
    }
}
