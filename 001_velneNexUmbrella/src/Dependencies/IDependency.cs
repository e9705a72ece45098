using System.ComponentModel;

namespace velneNex.Umbrella.Dependencies
{
	/// <summary>
	/// Something that tells, through PropertyChanged, when what depends on it must be evaluated again.
	/// </summary>
	public interface IDependency : INotifyPropertyChanged
	{
		void Invalidate();
	}

	public interface IDependency<out T> : IDependency
	{
		T Value { get; }
	}
}
