// Stand-in for the CPF UI framework (not served by any registry): object model only, no drawing; written from this tree's calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using CPF.Controls;
using CPF.Drawing;
using CPF.Platform;
using SkiaSharp;

namespace CPF.Threading
{
	/// <summary>
	/// The UI loop. While Application.Run (or a modal dialog) runs the loop, BeginInvoke queues the
	/// action for it and Invoke waits for it to run there; with no loop running, both run the
	/// action at once on the calling thread.
	/// </summary>
	public class Dispatcher
	{
		private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		private Thread thread;
		private int depth;

		public static Dispatcher MainThread { get; } = new Dispatcher();

		internal bool IsLoopRunning
		{
			get { return Volatile.Read(ref depth) > 0; }
		}

		internal bool CheckAccess()
		{
			return Thread.CurrentThread == thread;
		}

		public void BeginInvoke(Action action)
		{
			if (IsLoopRunning)
			{
				queue.Add(action);
			}
			else
			{
				action();
			}
		}

		public void Invoke(Action action)
		{
			if (!IsLoopRunning || CheckAccess())
			{
				action();
				return;
			}
			ExceptionDispatchInfo error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim(false))
			{
				queue.Add(() =>
				{
					try
					{
						action();
					}
					catch (Exception ex)
					{
						error = ExceptionDispatchInfo.Capture(ex);
					}
					finally
					{
						done.Set();
					}
				});
				done.Wait();
			}
			if (error != null)
			{
				error.Throw();
			}
		}

		/// <summary>Runs the loop on this thread until done is true; an action's exception is reported and the loop goes on.</summary>
		internal void RunUntil(Func<bool> done, Action start)
		{
			Thread previous = thread;
			SynchronizationContext previousContext = SynchronizationContext.Current;
			thread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
			Interlocked.Increment(ref depth);
			try
			{
				start();
				while (!done())
				{
					Action action = queue.Take();
					try
					{
						action();
					}
					catch (Exception ex)
					{
						Console.Error.WriteLine("CPF: unhandled exception on the UI thread: " + ex);
					}
					Window.UpdateShownLayouts();
				}
			}
			finally
			{
				Interlocked.Decrement(ref depth);
				thread = previous ?? thread;
				SynchronizationContext.SetSynchronizationContext(previousContext);
			}
		}

		internal void Wake()
		{
			if (IsLoopRunning)
			{
				queue.Add(() => { });
			}
		}
	}

	/// <summary>Lets an await that began on the UI loop resume on it.</summary>
	internal class DispatcherSynchronizationContext : SynchronizationContext
	{
		private readonly Dispatcher dispatcher;

		internal DispatcherSynchronizationContext(Dispatcher dispatcher)
		{
			this.dispatcher = dispatcher;
		}

		public override void Post(SendOrPostCallback callback, object state)
		{
			dispatcher.BeginInvoke(() => callback(state));
		}

		public override void Send(SendOrPostCallback callback, object state)
		{
			dispatcher.Invoke(() => callback(state));
		}

		public override SynchronizationContext CreateCopy()
		{
			return this;
		}
	}
}

namespace CPF.Platform
{
	public enum OperatingSystemType
	{
		Windows,
		Linux
	}

	public abstract class RuntimePlatform
	{
		internal virtual IList<Screen> GetScreens()
		{
			return new Screen[0];
		}
	}

	public class Screen
	{
		internal Screen(Rect bounds)
		{
			Bounds = bounds;
		}

		public Rect Bounds { get; }

		/// <summary>The screens the platform given to Application.Initialize reports.</summary>
		public static IList<Screen> AllScreens
		{
			get { return Application.Platform == null ? new Screen[0] : Application.Platform.GetScreens(); }
		}
	}
}

namespace CPF.Linux
{
	/// <summary>Reports the X11 display's default screen; there are no screens without a display.</summary>
	public class LinuxPlatform : RuntimePlatform
	{
		internal override IList<Screen> GetScreens()
		{
			try
			{
				IntPtr display = XOpenDisplay(IntPtr.Zero);
				if (display == IntPtr.Zero)
				{
					return new Screen[0];
				}
				try
				{
					int screen = XDefaultScreen(display);
					return new[] { new Screen(new Rect(0, 0, XDisplayWidth(display, screen), XDisplayHeight(display, screen))) };
				}
				finally
				{
					XCloseDisplay(display);
				}
			}
			catch (DllNotFoundException)
			{
				return new Screen[0];
			}
		}

		[DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(IntPtr name);

		[DllImport("libX11.so.6")]
		private static extern int XDefaultScreen(IntPtr display);

		[DllImport("libX11.so.6")]
		private static extern int XDisplayWidth(IntPtr display, int screen);

		[DllImport("libX11.so.6")]
		private static extern int XDisplayHeight(IntPtr display, int screen);

		[DllImport("libX11.so.6")]
		private static extern int XCloseDisplay(IntPtr display);
	}
}

namespace CPF.Windows
{
	public class WindowsPlatform : RuntimePlatform
	{
	}
}

namespace CPF.Skia
{
	/// <summary>Measures text with SkiaSharp, using the fonts given to Application.LoadFont first.</summary>
	public class SkiaDrawingFactory : DrawingFactory
	{
		private static readonly ConcurrentDictionary<string, SKTypeface> fonts = new ConcurrentDictionary<string, SKTypeface>();

		internal static void RegisterFont(string name, Stream stream)
		{
			using (SKData data = SKData.Create(stream))
			{
				SKTypeface typeface = data == null ? null : SKTypeface.FromData(data);
				if (typeface == null)
				{
					throw new ArgumentException("The font file could not be read: " + name);
				}
				fonts[name] = typeface;
			}
		}

		public override Size MeasureString(string text, Font font, float maxWidth = float.MaxValue)
		{
			using (SKFont skFont = CreateFont(font))
			{
				float width = 0;
				int rows = 0;
				foreach (string rawLine in (text ?? "").Split('\n'))
				{
					string line = rawLine.TrimEnd('\r');
					rows++;
					float rowWidth = skFont.MeasureText(line);
					if (rowWidth > maxWidth)
					{
						rowWidth = 0;
						foreach (string element in Extension.TextElements(line))
						{
							float elementWidth = skFont.MeasureText(element);
							if (rowWidth > 0 && rowWidth + elementWidth > maxWidth)
							{
								width = Math.Max(width, rowWidth);
								rows++;
								rowWidth = 0;
							}
							rowWidth += elementWidth;
						}
					}
					width = Math.Max(width, rowWidth);
				}
				return new Size(width, rows * skFont.Spacing);
			}
		}

		internal override float GetLineHeight(Font font)
		{
			using (SKFont skFont = CreateFont(font))
			{
				return skFont.Spacing;
			}
		}

		private static SKFont CreateFont(Font font)
		{
			SKTypeface typeface;
			if (font.FontFamily == null || !fonts.TryGetValue(font.FontFamily, out typeface))
			{
				bool bold = (font.FontStyle & FontStyles.Bold) != 0;
				bool italic = (font.FontStyle & FontStyles.Italic) != 0;
				SKFontStyle style = bold && italic ? SKFontStyle.BoldItalic : bold ? SKFontStyle.Bold : italic ? SKFontStyle.Italic : SKFontStyle.Normal;
				typeface = (font.FontFamily == null ? null : SKTypeface.FromFamilyName(font.FontFamily, style)) ?? SKTypeface.Default;
			}
			return new SKFont(typeface, font.FontSize);
		}
	}

	public static class Extension
	{
		public static float MeasureString(this SKPaint paint, string text)
		{
			return paint.MeasureText(text);
		}

		/// <summary>Each character of the text (a surrogate pair or combined sequence is one) with its width.</summary>
		public static IList<ValueTuple<string, float>> MeasureAllChar(this SKPaint paint, string text)
		{
			List<ValueTuple<string, float>> widths = new List<ValueTuple<string, float>>();
			foreach (string element in TextElements(text))
			{
				widths.Add(new ValueTuple<string, float>(element, paint.MeasureText(element)));
			}
			return widths;
		}

		internal static IEnumerable<string> TextElements(string text)
		{
			TextElementEnumerator elements = StringInfo.GetTextElementEnumerator(text ?? "");
			while (elements.MoveNext())
			{
				yield return elements.GetTextElement();
			}
		}
	}
}

namespace CPF.Design
{
	/// <summary>Names the style sheet a designer would load for the control; nothing reads it at run time.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DesignerLoadStyleAttribute : Attribute
	{
		public DesignerLoadStyleAttribute(string path)
		{
			Path = path;
		}

		internal string Path { get; }
	}
}

namespace CPF.Shapes
{
	using System.Collections.ObjectModel;

	public abstract class Shape : UIElement
	{
		public ViewFill Fill
		{
			get { return GetValue<ViewFill>(); }
			set { SetValue(value); }
		}

		public Stroke StrokeStyle
		{
			get { return GetValue<Stroke>(); }
			set { SetValue(value); }
		}

		public Collection<Point> Points { get; } = new Collection<Point>();
	}

	public class Polyline : Shape
	{
	}

	public class Polygon : Shape
	{
	}
}

// Namespaces the tree imports without using a type from them.
namespace CPF.Animation
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace CPF.Charts
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace CPF.DAndD
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace CPF.Diagnostics
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace CPF.Effects
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace CPF.Imaging
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace CPF.Linq
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace CPF.Translation
{
	internal static class NamespacePlaceholder
	{
	}
}
