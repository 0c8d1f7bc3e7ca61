// Stand-in for the CPF UI framework (not served by any registry): object model only, no drawing; written from this tree's calls.
using System;
using CPF.Drawing;

namespace CPF.Input
{
	[Flags]
	public enum InputModifiers
	{
		None = 0,
		Alt = 1,
		Control = 2,
		Shift = 4
	}

	public enum MouseButtonState
	{
		Released,
		Pressed
	}

	public class MouseEventArgs : RoutedEventArgs
	{
		public MouseEventArgs(Point location, MouseButtonState leftButton = MouseButtonState.Released)
		{
			Location = location;
			LeftButton = leftButton;
		}

		/// <summary>Where the mouse is, relative to the element that raises the event.</summary>
		public Point Location { get; }

		public MouseButtonState LeftButton { get; }
	}

	public enum MouseButton
	{
		None,
		Left,
		Right
	}

	public class MouseButtonEventArgs : MouseEventArgs
	{
		public MouseButtonEventArgs(Point location, MouseButtonState leftButton = MouseButtonState.Pressed, MouseButton mouseButton = MouseButton.Left)
			: base(location, leftButton)
		{
			MouseButton = mouseButton;
		}

		/// <summary>The button that changed state.</summary>
		public MouseButton MouseButton { get; }
	}

	public class MouseWheelEventArgs : MouseEventArgs
	{
		public MouseWheelEventArgs(Point location, Vector delta)
			: base(location)
		{
			Delta = delta;
		}

		public Vector Delta { get; }
	}

	public class KeyEventArgs : RoutedEventArgs
	{
		public KeyEventArgs(Keys key, InputModifiers modifiers = InputModifiers.None)
		{
			Key = key;
			Modifiers = modifiers;
		}

		public Keys Key { get; }

		public InputModifiers Modifiers { get; }
	}

	public class GotFocusEventArgs : RoutedEventArgs
	{
	}

	public static class MouseDevice
	{
		/// <summary>The screen position of the last mouse event raised.</summary>
		public static PixelPoint Location { get; internal set; }
	}

	/// <summary>Keyboard keys; Return is another name for Enter.</summary>
	public enum Keys
	{
		None, Cancel, Back, Tab, Clear, Enter, LeftShift, LeftCtrl, LeftAlt, Pause,
		CapsLock, KanaMode, JunjaMode, FinalMode, KanjiMode, Escape, ImeConvert, ImeNonConvert, ImeAccept, ImeModeChange,
		Space, PageUp, Next, End, Home, Left, Up, Right, Down, Select,
		Print, Execute, Snapshot, Insert, Delete, Help, D0, D1, D2, D3,
		D4, D5, D6, D7, D8, D9, A, B, C, D,
		E, F, G, H, I, J, K, L, M, N,
		O, P, Q, R, S, T, U, V, W, X,
		Y, Z, LWin, RWin, Apps, Sleep, NumPad0, NumPad1, NumPad2, NumPad3,
		NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9, Multiply, Add, Separator, Subtract,
		Decimal, Divide, F1, F2, F3, F4, F5, F6, F7, F8,
		F9, F10, F11, F12, F13, F14, F15, F16, F17, F18,
		F19, F20, F21, F22, F23, F24, NumLock, Scroll, RightShift, RightCtrl,
		RightAlt, BrowserBack, BrowserForward, BrowserRefresh, BrowserStop, BrowserSearch, BrowserFavorites, BrowserHome, VolumeMute, VolumeDown,
		VolumeUp, MediaNextTrack, MediaPreviousTrack, MediaStop, MediaPlayPause, LaunchMail, SelectMedia, LaunchApplication1, LaunchApplication2, OemSemicolon,
		OemPlus, OemComma, OemMinus, OemPeriod, OemQuestion, OemTilde, AbntC1, AbntC2, OemOpenBrackets, OemPipe,
		OemCloseBrackets, OemQuotes, Oem8, OemBackslash, ImeProcessed, OemAttn, OemFinish, OemCopy, OemAuto, OemEnlw,
		OemBackTab, Attn, CrSel, ExSel, EraseEof, Play, Zoom, NoName, Pa1, OemClear,
		LineFeed, DeadCharProcessed, System, Return = Enter
	}
}
