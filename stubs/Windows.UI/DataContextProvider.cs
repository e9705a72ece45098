/*
 * Stand-in for the Uno-on-Android Windows.UI.Xaml.IDataContextProvider, not the platform: a view
 * which holds a data context.
 */
namespace Windows.UI.Xaml
{
	public interface IDataContextProvider
	{
		object DataContext { get; set; }
	}
}
