/*
 * Provides static sizing and formatting helpers for chat rendering: fitting a size inside a square
 * bound while keeping its aspect ratio, shortening text to a pixel width by measuring it through
 * an IRender, and formatting a timestamp relative to the current local day.
 */
using System;
using System.Drawing;
namespace Telrorix.ChatRendering
{
    public class ChatRenderHelper
    {
        /// <summary>
        /// Only sizes with a side above maxSize are scaled; the longer side becomes maxSize and the
        /// other is multiplied first and then divided, truncating: 800x400 with 200 gives 200x100,
        /// and a square gives maxSize by maxSize.
        /// </summary>
        public static Size GetBitmapMaxSize(Size originSize, int maxSize)
        {
            Size size = new Size(0, 0);
            if (originSize.Width <= maxSize && originSize.Height <= maxSize)
            {
                size = originSize;
            }
            else
            {
                int width = 0;
                int height = 0;
                if (originSize.Width > originSize.Height)
                {
                    width = maxSize;
                    height = maxSize * originSize.Height / originSize.Width;
                }
                else
                {
                    height = maxSize;
                    width = maxSize * originSize.Width / originSize.Height;
                }
                size = new Size(width, height);
            }
            return size;
        }

        /// <summary>
        /// Null or empty text yields an empty string, and text measuring narrower than maxWidth is
        /// returned whole.
        /// </summary>
        public static string LimitText(IRender sysRender,string text, int fontSize, int maxWidth)
        {
            string resultFilterSelfInfo = string.Empty;
            if (!string.IsNullOrEmpty(text))
            {
                Size entireSize = sysRender.ComputeStringRenderSize(text, fontSize);
                if (entireSize.Width < maxWidth)
                    resultFilterSelfInfo = text;
                else
                {
                    string destinationFilterSelfInfo = string.Empty;
                    char[] arrTmpText = text.ToCharArray();
                    // Grows a prefix one character at a time and re-measures it; on first reaching
                    // maxWidth its last two characters are replaced by "..". The loop stops before
                    // the final character, so if no prefix reaches the width the text comes back
                    // minus that character.
                    for (int i = 0; i < arrTmpText.Length - 1; i++)
                    {
                        destinationFilterSelfInfo += arrTmpText[i];
                        Size tmpSize = sysRender.ComputeStringRenderSize(destinationFilterSelfInfo, fontSize);
                        if (tmpSize.Width >= maxWidth)
                        {
                            destinationFilterSelfInfo = destinationFilterSelfInfo.Substring(0, Math.Max(0, destinationFilterSelfInfo.Length - 2));
                            destinationFilterSelfInfo += "..";
                            break;
                        }
                    }
                    resultFilterSelfInfo = destinationFilterSelfInfo;
                }
            }
            return resultFilterSelfInfo;
        }
        /// <summary>
        /// Same calendar day as DateTime.Now gives only 24-hour time, such as "09:07"; otherwise
        /// two-digit month and day with 月 and 日 precede it, with no year.
        /// </summary>
        public static string GetTimeString(DateTime dt)
        {
            DateTime now = DateTime.Now;          
            if (dt.Year == now.Year)
            {
                if (dt.Month == now.Month)
                {
                    if (dt.Day == now.Day)
                    {
                        int hour = dt.Hour;
                        return hour.ToString("00") + ":" + dt.Minute.ToString("00");
                    }
                }
            }
            return dt.Month.ToString("00") + "月" + dt.Day.ToString("00") + "日 " + dt.Hour.ToString("00") + ":" + dt.Minute.ToString("00");
        }
    }
}
