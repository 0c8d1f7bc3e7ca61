// Stand-in for the CPF UI framework (not served by any registry): object model only, no drawing; written from this tree's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CPF.Drawing;
using CPF.Platform;
using CPF.Skia;
using CPF.Styling;
using CPF.Threading;

namespace CPF.Controls
{
	public enum WindowState
	{
		Normal,
		Minimized,
		Maximized,
		FullScreen
	}

	public class ClosingEventArgs : EventArgs
	{
		public bool Cancel { get; set; }
	}

	/// <summary>
	/// A top-level window without a screen: Show initializes it, Close raises Closing and Closed,
	/// and a dialog ends when it is closed or its DialogResult is set.
	/// </summary>
	public class Window : Control
	{
		private static readonly List<Window> shownWindows = new List<Window>();

		private readonly Dictionary<string, string> styleSheets = new Dictionary<string, string>();
		private readonly ManualResetEventSlim closedEvent = new ManualResetEventSlim(false);
		private TaskCompletionSource<object> dialog;

		internal bool IsShown { get; private set; }

		internal bool IsClosed { get; private set; }

		public string Title
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}

		public FloatField MinWidth
		{
			get { return GetValue<FloatField>(); }
			set { SetValue(value); }
		}

		public FloatField MinHeight
		{
			get { return GetValue<FloatField>(); }
			set { SetValue(value); }
		}

		public FloatField MaxWidth
		{
			get { return GetValue<FloatField>(); }
			set { SetValue(value); }
		}

		public FloatField MaxHeight
		{
			get { return GetValue<FloatField>(); }
			set { SetValue(value); }
		}

		public bool CanResize
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public bool TopMost
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public WindowState WindowState
		{
			get { return GetValue<WindowState>(); }
			set { SetValue(value); }
		}

		public PixelPoint Position
		{
			get { return GetValue<PixelPoint>(); }
			set { SetValue(value); }
		}

		/// <summary>Setting it ends a dialog: the window closes and the dialog hands this value back.</summary>
		public object DialogResult
		{
			get { return GetValue<object>(); }
			set
			{
				SetValue(value);
				if (dialog != null)
				{
					Close();
				}
			}
		}

		public event EventHandler<ClosingEventArgs> Closing
		{
			add { AddHandler(nameof(Closing), value); }
			remove { RemoveHandler(nameof(Closing), value); }
		}

		public event EventHandler Closed
		{
			add { AddHandler(nameof(Closed), value); }
			remove { RemoveHandler(nameof(Closed), value); }
		}

		public void Show()
		{
			EnsureInitialized();
			if (IsClosed)
			{
				return;
			}
			IsShown = true;
			lock (shownWindows)
			{
				if (!shownWindows.Contains(this))
				{
					shownWindows.Add(this);
				}
			}
			UpdateLayout();
		}

		public void Hide()
		{
			IsShown = false;
		}

		public void Close()
		{
			if (IsClosed)
			{
				return;
			}
			ClosingEventArgs closing = new ClosingEventArgs();
			InvokeEvent(nameof(Closing), closing);
			if (closing.Cancel)
			{
				return;
			}
			IsClosed = true;
			IsShown = false;
			lock (shownWindows)
			{
				shownWindows.Remove(this);
			}
			InvokeEvent(nameof(Closed), EventArgs.Empty);
			if (dialog != null)
			{
				dialog.TrySetResult(DialogResult);
			}
			closedEvent.Set();
			Dispatcher.MainThread.Wake();
		}

		/// <summary>Shows the window as a dialog; the task ends with DialogResult when it closes.</summary>
		public Task<object> ShowDialog(Window owner)
		{
			dialog = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
			Show();
			if (IsClosed)
			{
				dialog.TrySetResult(DialogResult);
			}
			return dialog.Task;
		}

		/// <summary>Shows the window as a dialog and keeps the UI loop running until it closes.</summary>
		public object ShowDialogSync(Window owner)
		{
			Dispatcher dispatcher = Dispatcher.MainThread;
			if (dispatcher.IsLoopRunning && !dispatcher.CheckAccess())
			{
				dispatcher.Invoke(() => ShowDialog(owner));
				closedEvent.Wait();
			}
			else
			{
				dispatcher.RunUntil(() => IsClosed, () => ShowDialog(owner));
			}
			return DialogResult;
		}

		/// <summary>Reads a style sheet (a res:// path or a file); with reload false a sheet already read is kept.</summary>
		public void LoadStyleFile(string path, bool reload = true)
		{
			if (!reload && styleSheets.ContainsKey(path))
			{
				return;
			}
			using (Stream stream = ResourceManager.Open(path))
			{
				if (stream == null)
				{
					Console.Error.WriteLine("CPF: style file not found: " + path);
					return;
				}
				using (StreamReader reader = new StreamReader(stream))
				{
					styleSheets[path] = reader.ReadToEnd();
				}
			}
		}

		internal static void UpdateShownLayouts()
		{
			Window[] windows;
			lock (shownWindows)
			{
				windows = shownWindows.ToArray();
			}
			foreach (Window window in windows)
			{
				window.UpdateLayout();
			}
		}
	}

	/// <summary>Writes its text to the console; the box counts as acknowledged at once.</summary>
	public static class MessageBox
	{
		public static Task<object> Show(string message, string title = null, Window owner = null)
		{
			Console.WriteLine(string.IsNullOrEmpty(title) ? message : title + ": " + message);
			return Task.FromResult<object>(true);
		}
	}

	public class FileDialogFilter
	{
		public string Name { get; set; }

		public string Extensions { get; set; }
	}

	/// <summary>There is no one to pick a file: the dialog ends at once with nothing picked.</summary>
	public class OpenFileDialog
	{
		public string Title { get; set; }

		public bool AllowMultiple { get; set; }

		public List<FileDialogFilter> Filters { get; set; } = new List<FileDialogFilter>();

		public Task<string[]> ShowAsync(Window owner)
		{
			return Task.FromResult(new string[0]);
		}
	}

	/// <summary>There is no one to choose a file: the dialog ends at once with no path.</summary>
	public class SaveFileDialog
	{
		public string Title { get; set; }

		public string InitialFileName { get; set; }

		public Task<string> ShowAsync(Window owner)
		{
			return Task.FromResult<string>(null);
		}
	}
}

namespace CPF
{
	using CPF.Controls;

	public static class Application
	{
		internal static RuntimePlatform Platform { get; private set; }

		/// <summary>Takes the platform and drawing factory given for the operating system this runs on.</summary>
		public static void Initialize(params (OperatingSystemType os, RuntimePlatform platform, DrawingFactory drawingFactory)[] platforms)
		{
			OperatingSystemType? current = OperatingSystem.IsWindows() ? OperatingSystemType.Windows : OperatingSystem.IsLinux() ? OperatingSystemType.Linux : (OperatingSystemType?)null;
			foreach (var entry in platforms)
			{
				if (entry.os == current)
				{
					Platform = entry.platform;
					DrawingFactory.Default = entry.drawingFactory;
					return;
				}
			}
		}

		/// <summary>Registers the font file (a res:// path or a file) under the given family name.</summary>
		public static void LoadFont(string path, string name)
		{
			using (Stream stream = ResourceManager.Open(path))
			{
				if (stream == null)
				{
					Console.Error.WriteLine("CPF: font file not found: " + path);
					return;
				}
				SkiaDrawingFactory.RegisterFont(name, stream);
			}
		}

		/// <summary>Shows the window and runs the UI loop on this thread until the window is closed.</summary>
		public static void Run(Window window)
		{
			Dispatcher.MainThread.RunUntil(() => window.IsClosed, window.Show);
		}
	}
}
