// Stand-in for the CPF UI framework (not served by any registry): object model only, no drawing; written from this tree's calls.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CPF.Drawing;
using SkiaSharp;

namespace CPF.Drawing
{
	public enum ImageFormat
	{
		Png,
		Jpeg
	}

	/// <summary>A decoded image; pixels, size, loading and saving hand on to SkiaSharp.</summary>
	public class Image : IDisposable
	{
		internal Image(SKBitmap pixels)
		{
			Pixels = pixels;
		}

		internal SKBitmap Pixels { get; }

		public int Width
		{
			get { return Pixels.Width; }
		}

		public int Height
		{
			get { return Pixels.Height; }
		}

		public static Image FromFile(string path)
		{
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("Image file not found.", path);
			}
			using (Stream stream = File.OpenRead(path))
			{
				return new Bitmap(stream);
			}
		}

		public static Image FromStream(Stream stream)
		{
			return new Bitmap(stream);
		}

		/// <summary>Encodes the image into a new stream, positioned at its start.</summary>
		public Stream SaveToStream(ImageFormat format)
		{
			using (SKImage image = SKImage.FromBitmap(Pixels))
			using (SKData data = image.Encode(format == ImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 100))
			{
				if (data == null)
				{
					throw new InvalidOperationException("The image could not be encoded as " + format + ".");
				}
				return new MemoryStream(data.ToArray());
			}
		}

		public void Dispose()
		{
			Pixels.Dispose();
		}
	}

	/// <summary>An image whose pixels are 32-bit BGRA words (ARGB in memory order of a little-endian uint).</summary>
	public class Bitmap : Image
	{
		public Bitmap(int width, int height)
			: base(new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Premul))
		{
			Pixels.Erase(SKColors.Transparent);
		}

		public Bitmap(Stream stream)
			: base(Decode(stream))
		{
		}

		public Bitmap(Image image)
			: base(image.Pixels.Copy())
		{
		}

		public BitmapLock Lock()
		{
			return new BitmapLock(Pixels);
		}

		private static SKBitmap Decode(Stream stream)
		{
			SKBitmap bitmap = SKBitmap.Decode(stream);
			if (bitmap == null)
			{
				throw new ArgumentException("The stream does not hold an image that can be decoded.");
			}
			return bitmap;
		}
	}

	/// <summary>Direct access to a bitmap's pixel memory while it is held.</summary>
	public class BitmapLock : IDisposable
	{
		internal BitmapLock(SKBitmap pixels)
		{
			DataPointer = pixels.GetPixels();
		}

		public IntPtr DataPointer { get; }

		public void Dispose()
		{
		}
	}
}

namespace CPF.Styling
{
	public static class ResourceManager
	{
		private static Image errorImage;

		/// <summary>The image shown where an image could not be had: a blank 16x16 bitmap.</summary>
		public static Image ErrorImage
		{
			get { return errorImage ?? (errorImage = new Bitmap(16, 16)); }
		}

		/// <summary>Loads the image at the path and hands it to the callback; nothing is called back when there is none.</summary>
		public static void GetImage(string path, Action<Image> callback)
		{
			Image image;
			using (Stream stream = Open(path))
			{
				if (stream == null)
				{
					return;
				}
				image = Image.FromStream(stream);
			}
			callback(image);
		}

		/// <summary>
		/// Opens "res://Assembly/folder/file" from the assembly's embedded resources (named by the
		/// path, or by the path with '.' for '/' at the end of the name), else from the file at that
		/// path under the program's folder; any other path is a file, relative to the program's
		/// folder. Gives null when there is none.
		/// </summary>
		internal static Stream Open(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			const string scheme = "res://";
			if (!path.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
			{
				string file = Path.IsPathRooted(path) ? path : Path.Combine(AppContext.BaseDirectory, path);
				return File.Exists(file) ? File.OpenRead(file) : null;
			}
			string rest = path.Substring(scheme.Length);
			int slash = rest.IndexOf('/');
			if (slash < 0)
			{
				return null;
			}
			string assemblyName = rest.Substring(0, slash);
			string relative = rest.Substring(slash + 1);
			Assembly assembly = FindAssembly(assemblyName);
			if (assembly != null)
			{
				string dotted = relative.Replace('/', '.').Replace('\\', '.');
				string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n == relative || n == dotted || n.EndsWith("." + dotted, StringComparison.Ordinal));
				if (name != null)
				{
					return assembly.GetManifestResourceStream(name);
				}
			}
			string local = Path.Combine(AppContext.BaseDirectory, relative);
			return File.Exists(local) ? File.OpenRead(local) : null;
		}

		private static Assembly FindAssembly(string name)
		{
			Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
			if (loaded != null)
			{
				return loaded;
			}
			try
			{
				return Assembly.Load(new AssemblyName(name));
			}
			catch (IOException)
			{
				return null;
			}
		}
	}
}
