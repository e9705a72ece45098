/*
 * Stand-in for the dependency properties of Uno, not the platform: a property is registered with
 * its owner and default value, each object keeps its own values, and setting a different value
 * calls the property's changed callback. DependencyObject is an interface, as in Uno on Android;
 * GetValue, SetValue and ClearValue are extensions on it, and on any object (values are kept for
 * plain objects too).
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Runtime.CompilerServices;

namespace Windows.UI.Xaml
{
	public interface IDependencyObject
	{
	}

	public interface DependencyObject : IDependencyObject
	{
	}

	public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

	public class DependencyPropertyChangedEventArgs : EventArgs
	{
		public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
		{
			Property = property;
			OldValue = oldValue;
			NewValue = newValue;
		}

		public DependencyProperty Property { get; }

		public object OldValue { get; }

		public object NewValue { get; }
	}

	public class PropertyMetadata
	{
		public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback = null)
		{
			DefaultValue = defaultValue;
			PropertyChangedCallback = propertyChangedCallback;
		}

		public object DefaultValue { get; }

		public PropertyChangedCallback PropertyChangedCallback { get; }
	}

	public sealed class DependencyProperty
	{
		public static readonly object UnsetValue = new object();

		private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata)
		{
			Name = name;
			PropertyType = propertyType;
			OwnerType = ownerType;
			Metadata = metadata ?? new PropertyMetadata(propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null);
		}

		public string Name { get; }

		public Type PropertyType { get; }

		public Type OwnerType { get; }

		internal PropertyMetadata Metadata { get; }

		public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
		{
			return new DependencyProperty(name, propertyType, ownerType, typeMetadata);
		}

		public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
		{
			return new DependencyProperty(name, propertyType, ownerType, defaultMetadata);
		}
	}

	public static class DependencyObjectExtensions
	{
		private static readonly ConditionalWeakTable<object, Dictionary<DependencyProperty, object>> _values =
			new ConditionalWeakTable<object, Dictionary<DependencyProperty, object>>();

		/// <summary>
		/// Any thread may read or write here, under a lock on each object's value table; on the
		/// platform a DependencyObject throws when it is used off its own thread.
		/// </summary>
		public static object GetValue(this object instance, DependencyProperty property)
		{
			var values = _values.GetOrCreateValue(instance);
			lock (values)
			{
				return values.TryGetValue(property, out var value) ? value : property.Metadata.DefaultValue;
			}
		}

		public static void SetValue(this object instance, DependencyProperty property, object value)
		{
			var values = _values.GetOrCreateValue(instance);
			object oldValue;
			lock (values)
			{
				oldValue = values.TryGetValue(property, out var current) ? current : property.Metadata.DefaultValue;
				// UnsetValue is stored like any other value; on the platform, setting it is the
				// same as calling ClearValue.
				values[property] = value;
			}
			if (!Equals(oldValue, value))
			{
				property.Metadata.PropertyChangedCallback?.Invoke(instance as DependencyObject, new DependencyPropertyChangedEventArgs(property, oldValue, value));
			}
		}

		public static void ClearValue(this object instance, DependencyProperty property)
		{
			var values = _values.GetOrCreateValue(instance);
			bool had;
			object oldValue;
			lock (values)
			{
				had = values.TryGetValue(property, out oldValue);
				values.Remove(property);
			}
			if (had && !Equals(oldValue, property.Metadata.DefaultValue))
			{
				property.Metadata.PropertyChangedCallback?.Invoke(instance as DependencyObject, new DependencyPropertyChangedEventArgs(property, oldValue, property.Metadata.DefaultValue));
			}
		}
	}
}
