namespace velneNex.Umbrella.Decorator
{
	/// <summary>
	/// Base of the classes that wrap an instance of <typeparamref name="T"/>.
	/// </summary>
	public class Decorator<T>
	{
		public Decorator(T target)
		{
			Target = target;
		}

		public T Target { get; private set; }
	}
}
