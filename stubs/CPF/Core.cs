// Stand-in for the CPF UI framework (not served by any registry): object model only, no drawing; written from this tree's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace CPF
{
	/// <summary>
	/// Base of every object with named properties: values are kept by property name, and each
	/// change is reported through OnPropertyChanged and the PropertyChanged event.
	/// </summary>
	public class CpfObject
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public event EventHandler<CPFPropertyChangedEventArgs> PropertyChanged;

		internal T GetValue<T>(T defaultValue = default, [CallerMemberName] string propertyName = null)
		{
			object value;
			return values.TryGetValue(propertyName, out value) ? (T)value : defaultValue;
		}

		internal void SetValue<T>(T value, T defaultValue = default, [CallerMemberName] string propertyName = null)
		{
			object old;
			if (!values.TryGetValue(propertyName, out old))
			{
				old = defaultValue;
			}
			values[propertyName] = value;
			if (!Equals(old, value))
			{
				OnPropertyChanged(propertyName, old, value, null);
			}
		}

		internal void NotifyPropertyChanged(string propertyName, object oldValue, object newValue)
		{
			OnPropertyChanged(propertyName, oldValue, newValue, null);
		}

		protected virtual void OnPropertyChanged(string propertyName, object oldValue, object newValue, PropertyMetadataAttribute propertyMetadata)
		{
			PropertyChanged?.Invoke(this, new CPFPropertyChangedEventArgs(propertyName, oldValue, newValue));
		}
	}

	public class CPFPropertyChangedEventArgs : EventArgs
	{
		public CPFPropertyChangedEventArgs(string propertyName, object oldValue, object newValue)
		{
			PropertyName = propertyName;
			OldValue = oldValue;
			NewValue = newValue;
		}

		public string PropertyName { get; }

		public object OldValue { get; }

		public object NewValue { get; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class PropertyMetadataAttribute : Attribute
	{
	}

	public class RoutedEventArgs : EventArgs
	{
	}

	public enum Visibility
	{
		Visible,
		Hidden,
		Collapsed
	}

	public enum VerticalAlignment
	{
		Stretch,
		Top,
		Center,
		Bottom
	}

	public enum BorderType
	{
		BorderThickness,
		NoBorder
	}

	public enum BindingMode
	{
		OneWay,
		TwoWay,
		OneTime
	}

	/// <summary>
	/// Value of an attached property: called with a value it stores it on the element, called
	/// without one it reads it back.
	/// </summary>
	public delegate T Attached<T>(UIElement element, OptionalParameter<T> value = default);

	public struct OptionalParameter<T>
	{
		internal OptionalParameter(T value)
		{
			Value = value;
			HasValue = true;
		}

		internal T Value { get; }

		internal bool HasValue { get; }

		public static implicit operator OptionalParameter<T>(T value)
		{
			return new OptionalParameter<T>(value);
		}
	}

	/// <summary>The attached values of one element, written as { { Grid.RowIndex, 0 } }.</summary>
	public class Attacheds : IEnumerable
	{
		private readonly UIElement owner;

		internal Attacheds(UIElement owner)
		{
			this.owner = owner;
		}

		public void Add<T>(Attached<T> attached, T value)
		{
			attached(owner, value);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return owner.AttachedValues.GetEnumerator();
		}
	}

	/// <summary>
	/// Handlers bound by event name: { nameof(MouseDown), handler } runs the handler with the
	/// element and the event arguments whenever the element raises that event.
	/// </summary>
	public class Commands : IEnumerable<KeyValuePair<string, Action<CpfObject, object>>>
	{
		private readonly List<KeyValuePair<string, Action<CpfObject, object>>> list = new List<KeyValuePair<string, Action<CpfObject, object>>>();

		public void Add(string eventName, Action<CpfObject, object> handler)
		{
			list.Add(new KeyValuePair<string, Action<CpfObject, object>>(eventName, handler));
		}

		internal void Execute(CpfObject sender, string eventName, object args)
		{
			foreach (var command in list.ToArray())
			{
				if (string.Equals(command.Key, eventName, StringComparison.OrdinalIgnoreCase))
				{
					command.Value(sender, args);
				}
			}
		}

		public IEnumerator<KeyValuePair<string, Action<CpfObject, object>>> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	/// <summary>
	/// One-way bindings of the owner's properties to a source object's properties, by name. The
	/// value is copied at once and again whenever the source reports that property changed.
	/// </summary>
	public class Bindings : IEnumerable
	{
		private readonly UIElement owner;
		private readonly List<object[]> list = new List<object[]>();

		internal Bindings(UIElement owner)
		{
			this.owner = owner;
		}

		public void Add(string targetProperty, string sourceProperty, object source, BindingMode mode = BindingMode.OneWay, Func<object, object> convert = null)
		{
			list.Add(new object[] { targetProperty, sourceProperty, source, mode, convert });
			Apply(targetProperty, sourceProperty, source, convert);
			CpfObject notifier = source as CpfObject;
			if (notifier != null && mode != BindingMode.OneTime)
			{
				notifier.PropertyChanged += (s, e) =>
				{
					if (e.PropertyName == sourceProperty)
					{
						Apply(targetProperty, sourceProperty, source, convert);
					}
				};
			}
		}

		private void Apply(string targetProperty, string sourceProperty, object source, Func<object, object> convert)
		{
			PropertyInfo from = FindProperty(source, sourceProperty);
			PropertyInfo to = FindProperty(owner, targetProperty);
			if (from == null || to == null || !to.CanWrite)
			{
				return;
			}
			object value = from.GetValue(source);
			if (convert != null)
			{
				value = convert(value);
			}
			if (value == null ? !to.PropertyType.IsValueType : to.PropertyType.IsInstanceOfType(value))
			{
				to.SetValue(owner, value);
			}
		}

		private static PropertyInfo FindProperty(object target, string name)
		{
			if (target == null || name == null)
			{
				return null;
			}
			return target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	/// <summary>Style class names of an element, given as one string separated by spaces or commas.</summary>
	public class Classes : IEnumerable<string>
	{
		private readonly List<string> names;

		public Classes(string names)
		{
			this.names = (names ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
		}

		public static implicit operator Classes(string names)
		{
			return new Classes(names);
		}

		public IEnumerator<string> GetEnumerator()
		{
			return names.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return names.GetEnumerator();
		}
	}

	/// <summary>Creates a fresh element of a given kind each time one is needed.</summary>
	public class UIElementTemplate<T> where T : UIElement
	{
		private readonly Func<T> create;

		public UIElementTemplate(Func<T> create)
		{
			this.create = create;
		}

		public T CreateElement()
		{
			return create();
		}
	}

	public static class ObjectExtenstions
	{
		/// <summary>Runs the action on the object and hands the same object back.</summary>
		public static T Apply<T>(this T obj, Action<T> action)
		{
			action(obj);
			return obj;
		}

		/// <summary>Copies the items into a new list.</summary>
		public static IList ToItems(this IEnumerable items)
		{
			List<object> list = new List<object>();
			if (items != null)
			{
				foreach (object item in items)
				{
					list.Add(item);
				}
			}
			return list;
		}
	}
}
