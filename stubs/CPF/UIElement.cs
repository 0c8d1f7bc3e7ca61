// Stand-in for the CPF UI framework (not served by any registry): object model only, no drawing; written from this tree's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using CPF.Threading;

namespace CPF
{
	/// <summary>
	/// An element of the visual tree. A control is initialized (InitializeComponent, its children,
	/// then OnInitialized) once its window is shown or it is added under an initialized parent.
	/// Sizes follow a plain stretch layout: a set size is kept, an unset or percentage size takes
	/// the parent's size less the margins.
	/// </summary>
	public class UIElement : CpfObject
	{
		private static UIElement focused;

		private readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();
		private Attacheds attacheds;
		private Commands commands;
		private Bindings bindings;
		private bool initStarted;
		private bool renderQueued;
		private Size lastActualSize;

		internal readonly Dictionary<string, object> AttachedValues = new Dictionary<string, object>();

		public UIElement()
		{
			VisualChildren = new UIElementCollection(this);
		}

		internal UIElementCollection VisualChildren { get; }

		internal UIElement Parent { get; set; }

		internal bool InitStarted
		{
			get { return initStarted; }
		}

		public UIElement Root
		{
			get
			{
				UIElement element = this;
				while (element.Parent != null)
				{
					element = element.Parent;
				}
				return element;
			}
		}

		public string Name
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}

		/// <summary>The control whose FindPresenterByName finds this element by its Name.</summary>
		public UIElement PresenterFor
		{
			get { return GetValue<UIElement>(); }
			set { SetValue(value); }
		}

		public FloatField Width
		{
			get { return GetValue<FloatField>(); }
			set { SetValue(value); }
		}

		public FloatField Height
		{
			get { return GetValue<FloatField>(); }
			set { SetValue(value); }
		}

		public SizeField Size
		{
			get { return new SizeField(Width, Height); }
			set
			{
				Width = value.Width;
				Height = value.Height;
			}
		}

		public FloatField MarginLeft
		{
			get { return GetValue<FloatField>(); }
			set { SetValue(value); }
		}

		public FloatField MarginTop
		{
			get { return GetValue<FloatField>(); }
			set { SetValue(value); }
		}

		public FloatField MarginRight
		{
			get { return GetValue<FloatField>(); }
			set { SetValue(value); }
		}

		public FloatField MarginBottom
		{
			get { return GetValue<FloatField>(); }
			set { SetValue(value); }
		}

		public Thickness Margin
		{
			get { return new Thickness(MarginLeft.Value, MarginTop.Value, MarginRight.Value, MarginBottom.Value); }
			set
			{
				MarginLeft = value.Left;
				MarginTop = value.Top;
				MarginRight = value.Right;
				MarginBottom = value.Bottom;
			}
		}

		public Visibility Visibility
		{
			get { return GetValue<Visibility>(); }
			set { SetValue(value); }
		}

		public bool IsAntiAlias
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public bool ClipToBounds
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public bool IsHitTestVisible
		{
			get { return GetValue(true); }
			set { SetValue(value, true); }
		}

		public bool IsEnabled
		{
			get { return GetValue(true); }
			set { SetValue(value, true); }
		}

		public object Cursor
		{
			get { return GetValue<object>(); }
			set { SetValue(value); }
		}

		public object ToolTip
		{
			get { return GetValue<object>(); }
			set { SetValue(value); }
		}

		public object Tag
		{
			get { return GetValue<object>(); }
			set { SetValue(value); }
		}

		public Classes Classes
		{
			get { return GetValue<Classes>(); }
			set { SetValue(value); }
		}

		public ViewFill Background
		{
			get { return GetValue<ViewFill>(); }
			set { SetValue(value); }
		}

		public ViewFill BorderFill
		{
			get { return GetValue<ViewFill>(); }
			set { SetValue(value); }
		}

		public Thickness BorderThickness
		{
			get { return GetValue<Thickness>(); }
			set { SetValue(value); }
		}

		public BorderType BorderType
		{
			get { return GetValue<BorderType>(); }
			set { SetValue(value); }
		}

		public object DataContext
		{
			get { return GetValue<object>(); }
			set { SetValue(value); }
		}

		public object CommandContext
		{
			get { return GetValue<object>(); }
			set { SetValue(value); }
		}

		public Transform RenderTransform
		{
			get { return GetValue<Transform>(); }
			set { SetValue(value); }
		}

		public Attacheds Attacheds
		{
			get { return attacheds ?? (attacheds = new Attacheds(this)); }
		}

		public Commands Commands
		{
			get { return commands ?? (commands = new Commands()); }
		}

		public Bindings Bindings
		{
			get { return bindings ?? (bindings = new Bindings(this)); }
		}

		/// <summary>Always false: there is no designer.</summary>
		public bool DesignMode
		{
			get { return false; }
		}

		public bool IsInitialized { get; private set; }

		public Size ActualSize
		{
			get
			{
				if (Visibility == Visibility.Collapsed)
				{
					return new Size(0, 0);
				}
				return new Size(Resolve(Width, MarginLeft, MarginRight, true), Resolve(Height, MarginTop, MarginBottom, false));
			}
		}

		public event EventHandler<MouseButtonEventArgs> MouseDown
		{
			add { AddHandler(nameof(MouseDown), value); }
			remove { RemoveHandler(nameof(MouseDown), value); }
		}

		public event EventHandler<MouseButtonEventArgs> PreviewMouseDown
		{
			add { AddHandler(nameof(PreviewMouseDown), value); }
			remove { RemoveHandler(nameof(PreviewMouseDown), value); }
		}

		public event EventHandler<MouseButtonEventArgs> MouseUp
		{
			add { AddHandler(nameof(MouseUp), value); }
			remove { RemoveHandler(nameof(MouseUp), value); }
		}

		public event EventHandler<MouseWheelEventArgs> MouseWheel
		{
			add { AddHandler(nameof(MouseWheel), value); }
			remove { RemoveHandler(nameof(MouseWheel), value); }
		}

		public event EventHandler<MouseEventArgs> MouseMove
		{
			add { AddHandler(nameof(MouseMove), value); }
			remove { RemoveHandler(nameof(MouseMove), value); }
		}

		public event EventHandler<MouseEventArgs> MouseLeave
		{
			add { AddHandler(nameof(MouseLeave), value); }
			remove { RemoveHandler(nameof(MouseLeave), value); }
		}

		public event EventHandler<KeyEventArgs> KeyDown
		{
			add { AddHandler(nameof(KeyDown), value); }
			remove { RemoveHandler(nameof(KeyDown), value); }
		}

		public event EventHandler<KeyEventArgs> KeyUp
		{
			add { AddHandler(nameof(KeyUp), value); }
			remove { RemoveHandler(nameof(KeyUp), value); }
		}

		public event EventHandler<GotFocusEventArgs> GotFocus
		{
			add { AddHandler(nameof(GotFocus), value); }
			remove { RemoveHandler(nameof(GotFocus), value); }
		}

		public event EventHandler<RoutedEventArgs> LostFocus
		{
			add { AddHandler(nameof(LostFocus), value); }
			remove { RemoveHandler(nameof(LostFocus), value); }
		}

		public event EventHandler DesiredSizeChanged
		{
			add { AddHandler(nameof(DesiredSizeChanged), value); }
			remove { RemoveHandler(nameof(DesiredSizeChanged), value); }
		}

		protected virtual void InitializeComponent()
		{
		}

		protected virtual void OnInitialized()
		{
		}

		protected virtual void OnRender(DrawingContext dc)
		{
		}

		protected virtual void OnCaptureMouse()
		{
		}

		protected virtual void OnMouseDown(MouseButtonEventArgs e)
		{
			InvokeEvent(nameof(MouseDown), e);
		}

		/// <summary>
		/// Stands in for the platform's input: raises the named event on this element (handlers,
		/// then the Commands bound to that name).
		/// </summary>
		public void RaiseEvent(string eventName, EventArgs e)
		{
			MouseEventArgs mouse = e as MouseEventArgs;
			if (mouse != null)
			{
				Point screen = PointToScreen(mouse.Location);
				MouseDevice.Location = new PixelPoint((int)screen.X, (int)screen.Y);
			}
			MouseButtonEventArgs button = e as MouseButtonEventArgs;
			if (button != null && string.Equals(eventName, nameof(MouseDown), StringComparison.OrdinalIgnoreCase))
			{
				OnMouseDown(button);
			}
			else
			{
				InvokeEvent(eventName, e);
			}
			OnEventRaised(eventName, e);
		}

		internal virtual void OnEventRaised(string eventName, EventArgs e)
		{
		}

		public T FindPresenterByName<T>(string name) where T : UIElement
		{
			foreach (UIElement element in Descendants())
			{
				T found = element as T;
				if (found != null && element.PresenterFor == this && element.Name == name)
				{
					return found;
				}
			}
			return null;
		}

		public bool Focus()
		{
			if (!IsEnabled)
			{
				return false;
			}
			UIElement old = focused;
			if (old == this)
			{
				return true;
			}
			focused = this;
			if (old != null)
			{
				old.InvokeEvent(nameof(LostFocus), new RoutedEventArgs());
			}
			InvokeEvent(nameof(GotFocus), new GotFocusEventArgs());
			return true;
		}

		/// <summary>Asks for OnRender to run on the UI loop, once, while the element's window is shown.</summary>
		public void Invalidate()
		{
			Window window = Root as Window;
			if (window == null || !window.IsShown || renderQueued || !Dispatcher.MainThread.IsLoopRunning)
			{
				return;
			}
			renderQueued = true;
			Dispatcher.MainThread.BeginInvoke(() =>
			{
				renderQueued = false;
				if (Visibility == Visibility.Visible)
				{
					OnRender(new DrawingContext(null));
				}
			});
		}

		/// <summary>Turns a point of this element into a point of its window (margins added up the tree).</summary>
		public Point PointToView(Point point)
		{
			for (UIElement element = this; element.Parent != null; element = element.Parent)
			{
				point.Offset(element.MarginLeft.Value, element.MarginTop.Value);
			}
			return point;
		}

		public Point TransformPoint(Point point)
		{
			return PointToView(point);
		}

		public Point PointToScreen(Point point)
		{
			point = PointToView(point);
			Window window = Root as Window;
			if (window != null)
			{
				point.Offset(window.Position.X, window.Position.Y);
			}
			return point;
		}

		public Point PointToClient(Point point)
		{
			Point origin = PointToScreen(new Point(0, 0));
			return new Point(point.X - origin.X, point.Y - origin.Y);
		}

		internal void EnsureInitialized()
		{
			if (initStarted)
			{
				return;
			}
			initStarted = true;
			InitializeComponent();
			foreach (UIElement child in VisualChildren.ToArray())
			{
				child.EnsureInitialized();
			}
			IsInitialized = true;
			OnInitialized();
		}

		/// <summary>Reports ActualSize changes of this element and its descendants since the last pass.</summary>
		internal void UpdateLayout()
		{
			Size size = ActualSize;
			if (size.Width != lastActualSize.Width || size.Height != lastActualSize.Height)
			{
				Size old = lastActualSize;
				lastActualSize = size;
				NotifyPropertyChanged(nameof(ActualSize), old, size);
				InvokeEvent(nameof(DesiredSizeChanged), EventArgs.Empty);
			}
			foreach (UIElement child in VisualChildren.ToArray())
			{
				child.UpdateLayout();
			}
		}

		internal IEnumerable<UIElement> Descendants()
		{
			foreach (UIElement child in VisualChildren.ToArray())
			{
				yield return child;
				foreach (UIElement element in child.Descendants())
				{
					yield return element;
				}
			}
		}

		internal void AddHandler(string eventName, Delegate handler)
		{
			Delegate old;
			handlers.TryGetValue(eventName, out old);
			handlers[eventName] = Delegate.Combine(old, handler);
		}

		internal void RemoveHandler(string eventName, Delegate handler)
		{
			Delegate old;
			if (handlers.TryGetValue(eventName, out old))
			{
				handlers[eventName] = Delegate.Remove(old, handler);
			}
		}

		internal void InvokeEvent(string eventName, EventArgs e)
		{
			Delegate handler;
			if (handlers.TryGetValue(eventName, out handler) && handler != null)
			{
				foreach (Delegate one in handler.GetInvocationList())
				{
					try
					{
						one.DynamicInvoke(this, e);
					}
					catch (TargetInvocationException ex)
					{
						ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
					}
				}
			}
			if (commands != null)
			{
				commands.Execute(this, eventName, e);
			}
		}

		private float Resolve(FloatField length, FloatField near, FloatField far, bool horizontal)
		{
			if (!length.IsAuto && !length.IsPercent)
			{
				return length.Value;
			}
			float available = 0;
			if (Parent != null)
			{
				Size parent = Parent.ActualSize;
				available = Math.Max(0, (horizontal ? parent.Width : parent.Height) - near.Value - far.Value);
			}
			return length.IsPercent ? available * length.Value / 100 : available;
		}
	}

	/// <summary>The children of an element. Adding an element takes it from its former parent.</summary>
	public class UIElementCollection : IEnumerable<UIElement>
	{
		private readonly UIElement owner;
		private readonly List<UIElement> list = new List<UIElement>();

		internal UIElementCollection(UIElement owner)
		{
			this.owner = owner;
		}

		public int Count
		{
			get { return list.Count; }
		}

		public UIElement this[int index]
		{
			get { return list[index]; }
		}

		public UIElement Add(UIElement element)
		{
			Insert(list.Count, element);
			return element;
		}

		public void Insert(int index, UIElement element)
		{
			if (element.Parent != null)
			{
				element.Parent.VisualChildren.Remove(element);
			}
			list.Insert(Math.Min(index, list.Count), element);
			element.Parent = owner;
			if (owner.InitStarted)
			{
				element.EnsureInitialized();
			}
		}

		public bool Remove(UIElement element)
		{
			if (!list.Remove(element))
			{
				return false;
			}
			element.Parent = null;
			return true;
		}

		public int IndexOf(UIElement element)
		{
			return list.IndexOf(element);
		}

		public bool Contains(UIElement element)
		{
			return list.Contains(element);
		}

		public void Clear()
		{
			foreach (UIElement element in list.ToArray())
			{
				Remove(element);
			}
		}

		public IEnumerator<UIElement> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}
}
