// Stand-in for the CPF UI framework (not served by any registry): object model only, no drawing; written from this tree's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CPF.Drawing;
using CPF.Input;

namespace CPF.Controls
{
	public enum Orientation
	{
		Horizontal,
		Vertical
	}

	public enum Stretch
	{
		None,
		Fill,
		Uniform,
		UniformToFill
	}

	public enum ScrollBarVisibility
	{
		Auto,
		Visible,
		Hidden,
		Disabled
	}

	/// <summary>A row height or column width: a number of pixels, Auto or Star (the rest).</summary>
	public struct GridLength
	{
		private readonly byte kind;

		private GridLength(float value, byte kind)
		{
			Value = value;
			this.kind = kind;
		}

		internal float Value { get; }

		public static GridLength Auto
		{
			get { return new GridLength(0, 1); }
		}

		public static GridLength Star
		{
			get { return new GridLength(1, 2); }
		}

		public static implicit operator GridLength(float value)
		{
			return new GridLength(value, 0);
		}
	}

	public class RowDefinition
	{
		public GridLength Height { get; set; } = GridLength.Star;
	}

	public class ColumnDefinition
	{
		public GridLength Width { get; set; } = GridLength.Star;
	}

	/// <summary>Base of the user controls and windows: a control builds its own children in InitializeComponent.</summary>
	public class Control : UIElement
	{
		public UIElementCollection Children
		{
			get { return VisualChildren; }
		}

		public ViewFill Foreground
		{
			get { return GetValue<ViewFill>(); }
			set { SetValue(value); }
		}

		public float FontSize
		{
			get { return GetValue(12f); }
			set { SetValue(value, 12f); }
		}

		public string FontFamily
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}
	}

	public class Panel : UIElement
	{
		public UIElementCollection Children
		{
			get { return VisualChildren; }
		}
	}

	public class Grid : Panel
	{
		public Collection<RowDefinition> RowDefinitions { get; } = new Collection<RowDefinition>();

		public Collection<ColumnDefinition> ColumnDefinitions { get; } = new Collection<ColumnDefinition>();

		public static Attached<int> RowIndex { get; } = Register<int>(nameof(RowIndex));

		public static Attached<int> ColumnIndex { get; } = Register<int>(nameof(ColumnIndex));

		public static Attached<int> RowSpan { get; } = Register<int>(nameof(RowSpan), 1);

		private static Attached<T> Register<T>(string name, T defaultValue = default)
		{
			string key = typeof(Grid).Name + "." + name;
			return (element, value) =>
			{
				object old;
				bool had = element.AttachedValues.TryGetValue(key, out old);
				if (!value.HasValue)
				{
					return had ? (T)old : defaultValue;
				}
				element.AttachedValues[key] = value.Value;
				if (!had || !Equals(old, value.Value))
				{
					element.NotifyPropertyChanged(key, had ? old : defaultValue, value.Value);
				}
				return value.Value;
			};
		}
	}

	public class StackPanel : Panel
	{
		public Orientation Orientation
		{
			get { return GetValue(Orientation.Vertical); }
			set { SetValue(value, Orientation.Vertical); }
		}
	}

	public class WrapPanel : Panel
	{
		public Orientation Orientation
		{
			get { return GetValue<Orientation>(); }
			set { SetValue(value); }
		}
	}

	/// <summary>A control showing one content; an element given as content becomes its child.</summary>
	public class ContentControl : Control
	{
		public object Content
		{
			get { return GetValue<object>(); }
			set
			{
				UIElement old = Content as UIElement;
				if (old != null)
				{
					VisualChildren.Remove(old);
				}
				SetValue(value);
				UIElement element = value as UIElement;
				if (element != null)
				{
					VisualChildren.Add(element);
				}
			}
		}
	}

	/// <summary>Raises Click when a mouse button is released over it.</summary>
	public class Button : ContentControl
	{
		public event EventHandler<RoutedEventArgs> Click
		{
			add { AddHandler(nameof(Click), value); }
			remove { RemoveHandler(nameof(Click), value); }
		}

		internal override void OnEventRaised(string eventName, EventArgs e)
		{
			RaiseClickOnMouseUp(this, eventName, e);
		}

		/// <summary>A mouse button released over the element is a click; the click carries the mouse arguments.</summary>
		internal static void RaiseClickOnMouseUp(UIElement element, string eventName, EventArgs e)
		{
			if (string.Equals(eventName, "MouseUp", StringComparison.OrdinalIgnoreCase))
			{
				MouseEventArgs mouse = e as MouseEventArgs;
				element.InvokeEvent("Click", mouse as MouseButtonEventArgs ?? new MouseButtonEventArgs(mouse == null ? default : mouse.Location, MouseButtonState.Released));
			}
		}
	}

	public class ScrollViewer : ContentControl
	{
		public ScrollBarVisibility HorizontalScrollBarVisibility
		{
			get { return GetValue<ScrollBarVisibility>(); }
			set { SetValue(value); }
		}
	}

	public class Label : Control
	{
		public string Text
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}
	}

	public class TextBlock : Control
	{
		public string Text
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}

		public TextAlignment TextAlignment
		{
			get { return GetValue<TextAlignment>(); }
			set { SetValue(value); }
		}

		public VerticalAlignment VerticalAlignment
		{
			get { return GetValue<VerticalAlignment>(); }
			set { SetValue(value); }
		}
	}

	public class TextBox : Control
	{
		public string Text
		{
			get { return GetValue(""); }
			set { SetValue(value, ""); }
		}

		public void AppentText(string text)
		{
			Text = Text + text;
		}
	}

	/// <summary>A text box with a password character and a choice of taking Return as a new line.</summary>
	public class ElTextBox : TextBox
	{
		public bool AcceptsReturn
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public char PasswordChar
		{
			get { return GetValue<char>(); }
			set { SetValue(value); }
		}
	}

	/// <summary>A control with one child element.</summary>
	public class Border : UIElement
	{
		public UIElement Child
		{
			get { return GetValue<UIElement>(); }
			set
			{
				UIElement old = Child;
				if (old != null)
				{
					VisualChildren.Remove(old);
				}
				SetValue(value);
				if (value != null)
				{
					VisualChildren.Add(value);
				}
			}
		}

		public CornerRadius CornerRadius
		{
			get { return GetValue<CornerRadius>(); }
			set { SetValue(value); }
		}

		public float ShadowBlur
		{
			get { return GetValue<float>(); }
			set { SetValue(value); }
		}
	}

	/// <summary>Shows an image: Source is an Image or its path (res:// or a file).</summary>
	public class Picture : UIElement
	{
		public object Source
		{
			get { return GetValue<object>(); }
			set { SetValue(value); }
		}

		public Stretch Stretch
		{
			get { return GetValue<Stretch>(); }
			set { SetValue(value); }
		}
	}

	public class ProgressBar : UIElement
	{
		public float Minimum
		{
			get { return GetValue<float>(); }
			set { SetValue(value); }
		}

		public float Maximum
		{
			get { return GetValue(100f); }
			set { SetValue(value, 100f); }
		}

		public float Value
		{
			get { return GetValue<float>(); }
			set { SetValue(value); }
		}

		public CornerRadius CornerRadius
		{
			get { return GetValue<CornerRadius>(); }
			set { SetValue(value); }
		}
	}

	/// <summary>A list of items given as a whole list or added one by one; setting Items copies the list.</summary>
	public class ItemsControl : Control
	{
		private readonly List<object> items = new List<object>();

		public IList Items
		{
			get { return items; }
			set
			{
				items.Clear();
				if (value != null)
				{
					items.AddRange(value.Cast<object>());
				}
				NotifyPropertyChanged(nameof(Items), null, items);
			}
		}
	}

	/// <summary>
	/// Selects one of its items by SelectedIndex; SelectedValue is that item, or the item's
	/// property named by SelectedValuePath. Each change of SelectedIndex raises SelectionChanged.
	/// </summary>
	public class ComboBox : ItemsControl
	{
		public int SelectedIndex
		{
			get { return GetValue(-1); }
			set
			{
				int old = SelectedIndex;
				SetValue(value, -1);
				if (old != value)
				{
					InvokeEvent(nameof(SelectionChanged), EventArgs.Empty);
				}
			}
		}

		public string SelectedValuePath
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}

		public bool IsDropDownOpen
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public IList SelectedItems
		{
			get
			{
				object item = SelectedItem;
				return item == null ? new List<object>() : new List<object> { item };
			}
		}

		public object SelectedValue
		{
			get
			{
				object item = SelectedItem;
				if (item == null || string.IsNullOrEmpty(SelectedValuePath))
				{
					return item;
				}
				return item.GetType().GetProperty(SelectedValuePath)?.GetValue(item);
			}
		}

		private object SelectedItem
		{
			get
			{
				int index = SelectedIndex;
				return index >= 0 && index < Items.Count ? Items[index] : null;
			}
		}

		public event EventHandler SelectionChanged
		{
			add { AddHandler(nameof(SelectionChanged), value); }
			remove { RemoveHandler(nameof(SelectionChanged), value); }
		}
	}

	/// <summary>A menu entry; its sub-entries are in Items and its popup in PopupPanel.</summary>
	public class MenuItem : ItemsControl
	{
		private Panel popupPanel;

		public object Header
		{
			get { return GetValue<object>(); }
			set { SetValue(value); }
		}

		public object Icon
		{
			get { return GetValue<object>(); }
			set { SetValue(value); }
		}

		public bool IsChecked
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public UIElementTemplate<Panel> ItemsPanel { get; set; } = new UIElementTemplate<Panel>(() => new StackPanel());

		public Panel PopupPanel
		{
			get { return popupPanel ?? (popupPanel = new Panel()); }
		}

		internal override void OnEventRaised(string eventName, EventArgs e)
		{
			Button.RaiseClickOnMouseUp(this, eventName, e);
		}

		internal void InitializeEntries()
		{
			EnsureInitialized();
			foreach (MenuItem item in Items.OfType<MenuItem>())
			{
				item.InitializeEntries();
			}
		}
	}

	/// <summary>A popup menu; opening it initializes its entries as showing them would.</summary>
	public class ContextMenu : ItemsControl
	{
		public bool IsOpen
		{
			get { return GetValue<bool>(); }
			set
			{
				SetValue(value);
				if (value)
				{
					EnsureInitialized();
					foreach (MenuItem item in Items.OfType<MenuItem>())
					{
						item.InitializeEntries();
					}
				}
			}
		}
	}

	/// <summary>The frame drawn around a window's content.</summary>
	public class WindowFrame : Control
	{
		public WindowFrame(Window window, UIElement content)
		{
			if (content != null)
			{
				VisualChildren.Add(content);
			}
		}

		public bool MaximizeBox
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public bool MinimizeBox
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public float ShadowBlur
		{
			get { return GetValue<float>(); }
			set { SetValue(value); }
		}
	}
}
