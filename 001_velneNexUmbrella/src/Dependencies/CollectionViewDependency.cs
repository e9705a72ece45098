/*
 * Signals a change whenever the current item of the watched collection view moves. It hooks again
 * whenever the dependency reports a change.
 */
using System;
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

		private ICollectionView subscribedView;

		/// <summary>
		/// Runs at construction and on every change of the dependency. Nothing is hooked while the
		/// dependency's Value is null.
		/// </summary>
		private void Subscribe()
		{
			var view = this.Dependency.Value;
			if (view == this.subscribedView)
			{
				return;
			}
			if (this.subscribedView != null)
			{
				this.subscribedView.CurrentChanged -= OnCurrentChanged;
			}
			this.subscribedView = view;
			if (view != null)
			{
				view.CurrentChanged += OnCurrentChanged;
			}
		}

		private void OnCurrentChanged(object sender, EventArgs e)
		{
			OnPropertyChanged();
		}
	}
}
