namespace velneNex.Umbrella.Presentation.Light
{
	internal partial class DynamicProperty
	{
		/// <summary>
		/// What the debugger shows of a dynamic property.
		/// </summary>
		internal class DynamicPropertyDebuggerProxy
		{
			private readonly DynamicProperty _property;

			public DynamicPropertyDebuggerProxy(DynamicProperty property)
			{
				_property = property;
			}

			public string Name
			{
				get { return _property.Name; }
			}

			public object Value
			{
				get { return ((_IDynamicProperty)_property).PeekLastValue(); }
			}
		}
	}
}
