namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// The dynamic properties of a view model.
	/// </summary>
	public interface IDynamicProperties
	{
		/// <summary>
		/// The property of that name, created on first use.
		/// </summary>
		IDynamicProperty Register(string name);

		/// <summary>
		/// Adds a provider asked for the properties that are not registered.
		/// </summary>
		void Register(IOnDemandDynamicPropertyProvider provider);
	}

	/// <summary>
	/// Gives and takes the values of properties that it makes on demand, by name.
	/// </summary>
	public interface IOnDemandDynamicPropertyProvider
	{
		bool TryGetValue(IDynamicProperties dynamicProperties, string propertyName, out object value);

		bool TrySetValue(IDynamicProperties dynamicProperties, string propertyName, object value);
	}
}
