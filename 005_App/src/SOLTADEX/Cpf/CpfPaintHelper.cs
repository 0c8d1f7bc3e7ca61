/*
 * Adapts the painting operations to the CPF drawing library. Each image method takes the CPF Image
 * or Bitmap out of SoltadexImage.Target, lets CPF or PaintHelper do the work, and wraps the result
 * in a new SoltadexImage whose Size copies the result's width and height. Images can be built from
 * raw ARGB32 buffers, encoded byte arrays, files and PNG base64 strings, and written back out as
 * JPEG bytes, PNG base64 or files. Cursor mapping turns SoltadexCursor values into CPF cursors.
 * Callers reach one shared instance through Singleton, UI work goes to UiSafeInvoker, and a
 * paint-type flag is kept for later reads.
 */
using System;
using CPF;
using CPF.Drawing;
using SOLTADEX.Passive;
using SOLTADEX.Passive.WhiteBoard;
using CPF.Imaging;
using System.IO;
using ESBasic;

namespace SOLTADEX.Cpf
{
    /// <summary>
    ///  桌面画板助手类
    /// </summary>
    public partial class CpfPaintHelper : IPaintHelper
    {
        /// <summary>
        /// Backing field for Singleton, created on first access without any locking.
        /// </summary>
        private static CpfPaintHelper _singleton;

        public static CpfPaintHelper Singleton
        {
            get
            {
                // In a single thread the body runs at most once, because the assignment makes the
                // field non-null.
                while (null == _singleton)
                {
                    _singleton = new CpfPaintHelper();
                }

                return _singleton;
            }
        }


        /// <summary>
        /// 放大
        /// </summary>
        /// <param name="img"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        public SoltadexImage Zoom(SoltadexImage img, int maxLength)
        {
            // Target must hold a CPF Bitmap; any other type makes this cast throw
            // InvalidCastException.
            Bitmap bitmap = (Bitmap)img.Target;
            Bitmap zoomBmp = PaintHelper.Zoom(bitmap, maxLength);
            // Size comes from the zoomed bitmap, so it reports the new dimensions rather than the
            // input's.
            return new SoltadexImage() { Target = zoomBmp, Size = new System.Drawing.Size(zoomBmp.Width, zoomBmp.Height) };
        }
        /// <summary>
        /// 获取指定显示器的大小
        /// </summary>
        /// <param name="screenIndex"></param>
        /// <returns></returns>
        public System.Drawing.Rectangle GetScreenBounds4Capture(int screenIndex)
        {
            // screenIndex indexes AllScreens directly, so a value outside 0 to count-1 throws. The
            // casts truncate the floating bounds to int, so a width of 1920.0 becomes 1920.
            var bounds = CPF.Platform.Screen.AllScreens[screenIndex].Bounds;
            return new System.Drawing.Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height);
        }





        /// <summary>
        /// 转换OmcsCursor
        /// </summary>
        /// <param name="cursor"></param>
        /// <returns></returns>
        public object ConvertSoltadexCursor(SoltadexCursor cursor)
        {
            // Starting value only; every branch of the switch overwrites it.
            Cursor cpfCursor = Cursors.Arrow;
            switch (cursor)
            {
                case SoltadexCursor.Arrow:
                    cpfCursor = Cursors.Arrow;
                    break;
                case SoltadexCursor.Ibeam:
                    cpfCursor = Cursors.Ibeam;
                    break;
                case SoltadexCursor.Wait:
                    cpfCursor = Cursors.Wait;
                    break;
                case SoltadexCursor.Cross:
                    cpfCursor = Cursors.Cross;
                    break;
                case SoltadexCursor.SizeAll:
                    cpfCursor = Cursors.SizeAll;
                    break;
                case SoltadexCursor.SizeWE:
                    cpfCursor = Cursors.SizeWestEast;
                    break;
                case SoltadexCursor.SizeNS:
                    cpfCursor = Cursors.SizeNorthSouth;
                    break;
                // VSplit and HSplit reuse the west-east and north-south sizing cursors.
                case SoltadexCursor.VSplit:
                    cpfCursor = Cursors.SizeWestEast;
                    break;
                case SoltadexCursor.HSplit:
                    cpfCursor = Cursors.SizeNorthSouth;
                    break;
                case SoltadexCursor.No:
                    cpfCursor = Cursors.No;
                    break;
                case SoltadexCursor.Hand:
                    cpfCursor = Cursors.Hand;
                    break;
                // Default and any value not listed fall back to the arrow.
                case SoltadexCursor.Default:
                default:
                    cpfCursor = Cursors.Arrow;
                    break;
            }

            return cpfCursor;
        }

        /// <summary>
        /// 由ARGB32格式的数据构建Image（主要用于截图）
        /// </summary>
        /// <param name="coreData"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public SoltadexImage ConstructARGB32Bitmap(byte[] coreData, int width, int height)
        {
            // coreData is expected to hold four bytes per pixel, so a 1920x1080 capture needs
            // 1920*1080*4 = 8,294,400 bytes.
            Bitmap bitmap = PaintHelper.ConstructARGB32Bitmap(coreData, width, height);
            return new SoltadexImage() { Target = bitmap, Size = new System.Drawing.Size(bitmap.Width, bitmap.Height) };
        }


        /// <summary>
        ///  从byte数组转换为Image
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public SoltadexImage ConvertBytesToImage(byte[] data)
        {
            SoltadexImage result = null;
            // Null or empty input gives null instead of an image, so callers must check the
            // result.
            if (null != data && data.Length > 0)
            {
                System.IO.MemoryStream stream = new System.IO.MemoryStream(data);
                Bitmap bitmap = new Bitmap(stream);
                result = new SoltadexImage() { Target = bitmap, Size = new System.Drawing.Size(bitmap.Width, bitmap.Height) };

            }
            return result;
        }


        /// <summary>
        /// 从文件系统加载
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public SoltadexImage LoadImage(string path)
        {
            Image img = Image.FromFile(path);
            return new SoltadexImage() { Target = img, Size = new System.Drawing.Size(img.Width, img.Height) };
        }


        /// <summary>
        /// 将画板转化为byte数组
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        public byte[] ConvertImageToBytes(SoltadexImage img)
        {
            Image image = (Image)img.Target;
            // JPEG encoding is lossy and drops any alpha channel, so transparent areas do not
            // survive this conversion.
            using (System.IO.Stream stream = image.SaveToStream(CPF.Drawing.ImageFormat.Jpeg))
            {
                var bytes = new byte[stream.Length];

                // Rewinds before reading so the copy starts at the first encoded byte, whatever
                // position the save left the stream at.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                stream.Read(bytes, 0, (int)stream.Length);
                return bytes;
            }
        }

        /// <summary>
        /// 旋转图片
        /// </summary>
        /// <param name="img"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public SoltadexImage RotateImage(SoltadexImage img, int angle)
        {
            Image imgTarget = (Image)img.Target;
            // The canvas keeps the source size, so content rotated outside it is clipped and
            // uncovered areas stay blank. For example, a 200x100 image given a quarter turn keeps
            // only its middle 100x100 part, standing in the region x 50 to 150.
            Bitmap bmp = new Bitmap(imgTarget.Width, imgTarget.Height);

            Rect imgRect = new Rect(0, 0, imgTarget.Width, imgTarget.Height);
            using (DrawingContext tg = DrawingContext.FromBitmap(bmp))
            {
                Matrix mtrxSave = new Matrix();

                // Rotates around the image centre, which is (100, 50) for a 200x100 image, so the
                // picture turns in place instead of swinging about the top-left corner.
                mtrxSave.RotateAt(angle, imgRect.X + imgRect.Width / 2f, imgRect.Y + imgRect.Height / 2f);

                tg.Transform = mtrxSave;
                // Source and destination rectangles are the same, so the image is drawn unscaled
                // and only the transform moves it.
                tg.DrawImage(imgTarget, imgRect, imgRect, 1);
            }

            return new SoltadexImage() { Target = bmp, Size = new System.Drawing.Size(imgTarget.Width, imgTarget.Height) };
        }

        /// <summary>
        /// 选择文件，返回路径
        /// </summary>
        /// <param name="parentWindow"></param>
        /// <param name="tip"></param>
        /// <returns></returns>
        public string GetFileToOpen(object parentWindow, string tip)
        {
            string[] result = new string[0];
            var task = Dialogs.FileDialogs.PickFileAsync((CPF.Controls.Window)parentWindow, tip, result);

            // Reading Result blocks until the picker closes. No selection gives an empty string;
            // otherwise the first chosen path is returned.
            return (task.Result.Length < 1) ? "" : task.Result[0];
        }



        public System.Drawing.Point GetCursorPosition()
        {
            return new System.Drawing.Point(0,0);
        }

        /// <summary>
        /// 释放空间
        /// </summary>
        /// <param name="img"></param>
        public void DiposeImage(SoltadexImage img)
        {
            if (img != null)
            {
                // Only Bitmap targets are disposed. Null images, null targets and other image
                // types are left untouched.
                var bitmap = img.Target as CPF.Drawing.Bitmap;
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }
        }

        public void SaveImage(SoltadexImage img, string path)
        {

            if (img != null)
            {
                var bitmap = img.Target as CPF.Drawing.Bitmap;
                // A target that is not a Bitmap is skipped silently, and no file is written.
                if (null == bitmap)
                {
                    return;
                }
                Imaging.ControlExtensions.SaveToFile(bitmap, path);
            }

        }

        /// <summary>
        /// 将图片转换为base64格式的字符串
        /// </summary>
        /// <param name="img"></param>
        public string ConvertImageToBase64String(SoltadexImage img)
        {
            // Any failure, including a null img or a target that is not a Bitmap, is caught and
            // reported as null.
            try
            {
                var bitmap = img.Target as CPF.Drawing.Bitmap;
                // PNG keeps the pixels exactly, unlike the JPEG bytes produced by
                // ConvertImageToBytes.
                Stream s = bitmap.SaveToStream(CPF.Drawing.ImageFormat.Png);
                byte[] arr = new byte[s.Length];
                // Rewinds so the read starts at the first byte of the encoded data.
                s.Position = 0;
                s.Read(arr, 0, (int)s.Length);
                s.Close();
                return Convert.ToBase64String(arr);
            }
            catch (Exception)
            {
                return null;
            }

        }
        /// <summary>
        /// 将base64格式的字符串转换为图片
        /// </summary>
        /// <param name="strbase64"></param>
        public SoltadexImage ConvertBase64StringToImage(string strbase64)
        {

            // Malformed base64 or data that cannot be decoded as an image gives null instead of an
            // exception.
            try
            {
                byte[] arr = Convert.FromBase64String(strbase64);
                MemoryStream ms = new MemoryStream(arr);
                CPF.Drawing.Bitmap bmp = new CPF.Drawing.Bitmap(ms);
                ms.Close();
                return new SoltadexImage() { Target = (object)bmp, Size = new System.Drawing.Size(((CPF.Drawing.Image)bmp).Width, ((CPF.Drawing.Image)bmp).Height) };
            }
            catch (Exception)
            {
                return null;
            }

        }

        public void DrawMouseCursorOnImage(SoltadexImage img, System.Drawing.Point location)
        {
        }



        /// <summary>
        ///  UI线程操作
        /// </summary>
        /// <param name="act"></param>
        public void ActionOnUI(CbGeneric act)
        {
            // ActionOnUI and ActionOnUISync both forward to the UiSafeInvoker method of the same
            // name. This class adds no thread handling of its own.
            UiSafeInvoker.ActionOnUI(act);
        }

        public void ActionOnUISync(CbGeneric act)
        {
            UiSafeInvoker.ActionOnUISync(act);
        }

        /// <summary>
        /// Written by SetPaintType and read by GetPaintType. Because the field is public, other
        /// code can also set it directly.
        /// </summary>
        public bool paintType;

        internal bool GetPaintType()
        {
            return paintType;
        }

        public void SetPaintType(bool type)
        {
            this.paintType = type;
        }

    }
}
