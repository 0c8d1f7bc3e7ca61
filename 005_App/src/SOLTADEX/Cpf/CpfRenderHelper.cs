/*
 * Drawing helpers for CPF: text measurement with width-limited truncation, conversion of points
 * and rectangles between System.Drawing and CPF types, and loading bitmaps from the embedded
 * resource catalog. LimitText measures through MeasureText, which uses the default DrawingFactory.
 */
using System;
using System.Linq;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using CPF.Shapes;
using CPF.Styling;
using ESBasic.Helpers;
namespace SOLTADEX.Cpf
{
    public static class CpfRenderHelper
    {
        public const string ResourcesCatalog = "res://SOLTADEX.Cpf/Resources/";

        /// <summary>
        /// 按宽度截断文本，超出部分以省略号结尾
        /// </summary>
        public static string LimitText(string s, Font font, int AllWidth)
        {
            Size size = CpfRenderHelper.MeasureText(s, font);
            string result;
            // Text narrower than AllWidth is returned unchanged; otherwise it is rebuilt one
            // character at a time until a prefix reaches the width.
            if (size.Width < (float)AllWidth)
            {
                result = s;
            }
            else
            {
                char[] array = s.ToCharArray();
                string text = string.Empty;
                for (int i = 0; i < array.Length - 1; i++)
                {
                    text += array[i].ToString();
                    Size size2 = CpfRenderHelper.MeasureText(text, font);
                    if (size2.Width >= (float)AllWidth)
                    {
                        // The first prefix that reaches the width loses its last two characters
                        // before the ellipsis is added: for "abcdef" reaching the limit at "abcd",
                        // the result is "ab…"; Math.Max keeps a one-character prefix from a
                        // negative length, giving just "…".
                        text = text.Substring(0, Math.Max(0, text.Length - 2));
                        text += "…";
                        return text;
                    }
                }
                result = text;
            }
            return result;
        }

        internal static Size MeasureText(string s, Font font, int maxWidth = 0)
        {
            Size result;
            // Null or empty text measures as zero size without calling the factory.
            if (string.IsNullOrEmpty(s))
            {
                result = new Size(0f, 0f);
            }
            else
            {
                // A maxWidth of 0, the default, uses the MeasureString overload that takes no
                // width.
                if (maxWidth == 0)
                {
                    result = DrawingFactory.Default.MeasureString(s, font);
                }
                else
                {
                    result = DrawingFactory.Default.MeasureString(s, font, maxWidth);
                }
            }
            return result;
        }

        /// <summary>
        /// 转换矩形
        /// </summary>
        public static CPF.Drawing.Rect Convert4Rectangle(global::System.Drawing.Rectangle rectangle)
        {
            float x = rectangle.X;
            float y = rectangle.Y;
            float width = rectangle.Width;
            float height = rectangle.Height;
            return new CPF.Drawing.Rect(x, y, width, height);
        }

        /// <summary>
        /// 查找资源中的位图
        /// </summary>
        public static global::CPF.Drawing.Bitmap FindAssetsBitmap(string filePath)
        {
            global::CPF.Drawing.Bitmap result;
            try
            {
                global::CPF.Drawing.Image img = null;
                // The prefix is the same string as ResourcesCatalog.
                string psSourceUrl = string.Format("{0}{1}", "res://SOLTADEX.Cpf/Resources/", filePath);
                CPF.Styling.ResourceManager.GetImage(psSourceUrl, (global::CPF.Drawing.Image e) => img = e);
                // img is set only by the callback; if GetImage has not invoked it by the time it
                // returns, img is still null and null is returned.
                if (img is null)
                {
                    result = null;
                }
                else
                {
                    result = new global::CPF.Drawing.Bitmap(img);
                }
            }
            catch (Exception exception)
            {
                // Any failure is shown in a message box and yields null.
                CPF.Controls.MessageBox.Show(exception.Message, null, null);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// 转换点
        /// </summary>
        public static CPF.Drawing.Point Convert4System_Point(global::System.Drawing.Point point)
        {
            float x = point.X;
            float y = point.Y;
            return new CPF.Drawing.Point(x, y);
        }

        public static global::System.Drawing.Point Convert4CPF_Point(CPF.Drawing.Point point)
        {
            // Casting truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
            return new global::System.Drawing.Point((int)point.X, (int)point.Y);
        } 
    }
}
