using System.ComponentModel;

namespace velneNex.Umbrella.Binding
{
	/// <summary>
	/// Base of the classes that tell when they change.
	/// </summary>
	public class Changeable : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
