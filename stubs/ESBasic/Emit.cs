// Stand-in for the ESBasic library (not served by any registry): written from this tree's calls only.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ESBasic.Emit.ForEntity
{
	/// <summary>
	/// Reads and writes an entity's properties by name.
	/// </summary>
	public interface IPropertyQuicker
	{
		object GetValue(object target, string propertyName);

		void SetValue(object target, string propertyName, object val);
	}

	public static class PropertyQuickerFactory
	{
		public static IPropertyQuicker CreatePropertyQuicker(Type entityType)
		{
			return new ReflectionPropertyQuicker(entityType);
		}

		private sealed class ReflectionPropertyQuicker : IPropertyQuicker
		{
			private readonly Dictionary<string, PropertyInfo> properties = new Dictionary<string, PropertyInfo>();

			public ReflectionPropertyQuicker(Type entityType)
			{
				foreach (PropertyInfo pro in entityType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					if (pro.GetIndexParameters().Length == 0 && !this.properties.ContainsKey(pro.Name))
					{
						this.properties.Add(pro.Name, pro);
					}
				}
			}

			public object GetValue(object target, string propertyName)
			{
				return this.Find(propertyName).GetValue(target, null);
			}

			public void SetValue(object target, string propertyName, object val)
			{
				this.Find(propertyName).SetValue(target, val, null);
			}

			private PropertyInfo Find(string propertyName)
			{
				PropertyInfo pro;
				if (!this.properties.TryGetValue(propertyName, out pro))
				{
					throw new MissingMemberException(propertyName);
				}
				return pro;
			}
		}
	}

	/// <summary>
	/// The properties chosen for a type together with the quicker that reads and writes them.
	/// </summary>
	public class TypeMetadata
	{
		private readonly IPropertyQuicker propertyQuicker;
		private readonly PropertyInfo[] properties;

		public TypeMetadata(IPropertyQuicker propertyQuicker, PropertyInfo[] properties)
		{
			this.propertyQuicker = propertyQuicker;
			this.properties = properties;
		}

		public IPropertyQuicker GetPropertyQuicker()
		{
			return this.propertyQuicker;
		}

		public PropertyInfo[] GetProperties()
		{
			return this.properties;
		}
	}
}

namespace ESBasic.Emit.DynamicBridge
{
	public interface IEventBridge
	{
		/// <summary>
		/// Subscribes the target's handlers to the source's events.
		/// </summary>
		void Initialize();
	}

	/// <summary>
	/// Bridges events of a source to a target: each event E of TSource (interfaces included) is handled by
	/// the target's instance method named "On" + E whose parameters match the event's delegate.
	/// </summary>
	public static class DynamicEventBridgeFactory
	{
		public static IEventBridge CreateEventBridge<TSource, TTarget>(TSource source, TTarget target)
		{
			return new ReflectionEventBridge(typeof(TSource), source, typeof(TTarget), target, null);
		}

		/// <summary>
		/// As above, limited to the one event named eventName.
		/// </summary>
		public static IEventBridge CreateEventBridge<TSource, TTarget>(TSource source, TTarget target, string eventName)
		{
			return new ReflectionEventBridge(typeof(TSource), source, typeof(TTarget), target, eventName);
		}

		private sealed class ReflectionEventBridge : IEventBridge
		{
			private readonly Type sourceType;
			private readonly object source;
			private readonly Type targetType;
			private readonly object target;
			private readonly string eventName;

			public ReflectionEventBridge(Type sourceType, object source, Type targetType, object target, string eventName)
			{
				this.sourceType = sourceType;
				this.source = source;
				this.targetType = targetType;
				this.target = target;
				this.eventName = eventName;
			}

			public void Initialize()
			{
				List<Type> types = new List<Type>();
				types.Add(this.sourceType);
				if (this.sourceType.IsInterface)
				{
					types.AddRange(this.sourceType.GetInterfaces());
				}
				HashSet<string> done = new HashSet<string>();
				foreach (Type type in types)
				{
					foreach (EventInfo ev in type.GetEvents(BindingFlags.Instance | BindingFlags.Public))
					{
						if ((this.eventName != null && ev.Name != this.eventName) || !done.Add(ev.Name))
						{
							continue;
						}
						MethodInfo invoke = ev.EventHandlerType.GetMethod("Invoke");
						List<Type> paramTypes = new List<Type>();
						foreach (ParameterInfo p in invoke.GetParameters())
						{
							paramTypes.Add(p.ParameterType);
						}
						MethodInfo handler = this.targetType.GetMethod("On" + ev.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, paramTypes.ToArray(), null);
						if (handler == null || handler.ReturnType != invoke.ReturnType)
						{
							continue;
						}
						ev.AddEventHandler(this.source, Delegate.CreateDelegate(ev.EventHandlerType, this.target, handler));
					}
				}
			}
		}
	}
}
