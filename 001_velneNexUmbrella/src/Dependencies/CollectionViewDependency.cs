/*
 * Signals a change whenever the current item of the watched collection view moves. It hooks again
 * whenever the dependency reports a change.
 */
using System.ComponentModel;

namespace velneNex.Umbrella.Dependencies
{
	public class CollectionViewDependency : Dependency
	{
		public CollectionViewDependency(IDependency<ICollectionView> dependency)
		{
			this.Dependency = dependency;
			this.Dependency.PropertyChanged += (s, e) => Subscribe();
			Subscribe();
		}

		public IDependency<ICollectionView> Dependency { get; private set; }
		/// <summary>
		/// Runs at construction and on every change of the dependency. It is skipped while the
		/// dependency's Value is null.
		/// </summary>
		private void Subscribe()
		{
			if (this.Dependency.Value != null)
			{
				this.Dependency.Value.CurrentChanged += (s, e) => OnPropertyChanged();
			}
		}
	}
}
