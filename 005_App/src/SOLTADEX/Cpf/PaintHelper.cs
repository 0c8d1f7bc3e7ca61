/*
 * Creates new bitmaps by drawing through a CPF DrawingContext. Zoom stretches an image to a given
 * size, or to the size that DrawingHelper.GetZoomSize derives from the image's dimensions and a
 * maximum length. ConstructARGB32Bitmap fills a bitmap with raw pixel bytes. SavePageAsBitmap
 * draws a page on a white background through a SysRenderAdapter, sized either from the page's own
 * boundary or from a caller-given size with a drawing callback. Methods that draw dispose their
 * context in a finally block, so only the returned bitmap is left for the caller.
 */
using CanvasRendering;
using CPF.Drawing;
using SOLTADEX.Passive;
using SOLTADEX.Paint;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SOLTADEX.Cpf
{
	public class PaintHelper
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Bitmap Zoom(Image origin, System.Drawing.Size newSize)
		{
			Bitmap result = new Bitmap(newSize.Width, newSize.Height);
			DrawingContext dc = DrawingContext.FromBitmap(result);
			try
			{
				dc.AntialiasMode = AntialiasMode.AntiAlias;
				// The destination rectangle spans the whole new bitmap and the source spans the
				// whole image, so the image is stretched to newSize even if the aspect ratio
				// changes.
				dc.DrawImage(origin, new Rect(0f, 0f, (float)newSize.Width, (float)newSize.Height), new Rect(0f, 0f, origin.Width, origin.Height), 1f);
			}
			finally
			{
				bool flag = dc == null;
				if (!flag)
				{
					((IDisposable)dc).Dispose();
				}
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Bitmap Zoom(Image origin, int maxLength)
		{
			return PaintHelper.Zoom(origin, DrawingHelper.GetZoomSize(origin.Width, origin.Height, maxLength));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Bitmap ConstructARGB32Bitmap(byte[] coreData, int width, int height)
		{
			Bitmap result = new Bitmap(width, height);
			BitmapLock bitmapLock = result.Lock();
			// The byte count comes from coreData alone, not from width and height, so the array
			// has to match the layout of the locked buffer.
			Marshal.Copy(coreData, 0, bitmapLock.DataPointer, coreData.Length);
			bitmapLock.Dispose();
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Bitmap SavePageAsBitmap(Page page)
		{
			System.Drawing.Rectangle boundary = page.GetBoundary();
			Bitmap bitmap = new Bitmap(boundary.Width, boundary.Height);
			DrawingContext drawingContext = DrawingContext.FromBitmap(bitmap);
			try
			{
				// Clearing first makes any area the page does not paint come out white.
				drawingContext.Clear(Color.White);
				drawingContext.AntialiasMode = AntialiasMode.AntiAlias;
				page.Draw(new SysRenderAdapter(drawingContext));
			}
			finally
			{
				bool flag = drawingContext == null;
				if (!flag)
				{
					((IDisposable)drawingContext).Dispose();
				}
			}
			return bitmap;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Bitmap SavePageAsBitmap(System.Drawing.Size size, Action<ISysRender, int?> drawPage, int? pageIndex)
		{
			Bitmap bitmap = new Bitmap(size.Width, size.Height);
			DrawingContext dc = DrawingContext.FromBitmap(bitmap);
			try
			{
				dc.Clear(Color.White);
				dc.AntialiasMode = AntialiasMode.AntiAlias;
				// pageIndex is passed on unchanged, so the callback decides what to draw for each
				// value, including null.
				drawPage(new SysRenderAdapter(dc), pageIndex);
			}
			finally
			{
				bool flag = dc == null;
				if (!flag)
				{
					((IDisposable)dc).Dispose();
				}
			}
			return bitmap;
		}
	}
}
