/*
 * Stand-in for Windows.UI.Xaml data binding, not the platform: a binding reads its path on the
 * element's data context (a property name, or "[key]" for an indexer taking a string) and writes
 * the value to the bound property, again each time the data context changes. One way only.
 */
using global::System.Collections.Generic;
using global::System.Linq;
using Windows.UI.Xaml.Data;

namespace Windows.UI.Xaml.Data
{
	public class Binding
	{
		public PropertyPath Path { get; set; }

		internal object Read(object source)
		{
			var path = Path?.Path;
			if (source == null || string.IsNullOrEmpty(path))
			{
				return source;
			}
			if (path.StartsWith("[") && path.EndsWith("]"))
			{
				var indexer = source.GetType().GetProperties()
					.FirstOrDefault(p => p.GetIndexParameters().Select(i => i.ParameterType).SequenceEqual(new[] { typeof(string) }));
				return indexer?.GetValue(source, new object[] { path.Substring(1, path.Length - 2) });
			}
			return source.GetType().GetProperty(path)?.GetValue(source);
		}
	}
}

namespace Windows.UI.Xaml
{
	public class PropertyPath
	{
		public PropertyPath(string path)
		{
			Path = path;
		}

		public string Path { get; }
	}

	public partial class FrameworkElement
	{
		private Dictionary<DependencyProperty, Binding> _bindings;

		public void SetBinding(DependencyProperty dp, Binding binding)
		{
			(_bindings ??= new Dictionary<DependencyProperty, Binding>())[dp] = binding;
			Apply(dp, binding);
		}

		private void Apply(DependencyProperty dp, Binding binding)
		{
			var value = binding.Read(DataContext);
			if (value == null && dp.PropertyType.IsValueType)
			{
				this.ClearValue(dp);
			}
			else
			{
				this.SetValue(dp, value);
			}
		}

		private void ApplyBindings()
		{
			foreach (var binding in _bindings?.ToArray() ?? new KeyValuePair<DependencyProperty, Binding>[0])
			{
				Apply(binding.Key, binding.Value);
			}
		}
	}
}
