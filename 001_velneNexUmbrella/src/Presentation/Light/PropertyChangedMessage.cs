/*
 * Carries the object whose property changed together with a value, both set once by the
 * constructor and read-only afterwards.
 */
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Extensions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;

namespace velneNex.Umbrella.Presentation.Light
{
	public class PropertyChangedMessage
	{
		public PropertyChangedMessage(object source, object value)
		{
			Source = source;
			Value = value;
		}

		public object Source
		{
			get; private set;
		}

		public object Value
		{
			get; private set;
		}
	}
}
