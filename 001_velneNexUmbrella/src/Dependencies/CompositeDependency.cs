/*
 * Raises its own change signal whenever any of the given dependencies signals.
 */
using System.Collections.Generic;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Dependencies
{
	public class CompositeDependency : Dependency
	{
		public CompositeDependency(params IDependency[] dependencies)
		{
			// Handlers are attached once, only to the dependencies passed here.
			this.Dependencies = dependencies;
			this.Dependencies.ForEach(x => x.PropertyChanged += (s, e) => OnPropertyChanged());
		}

		public IEnumerable<IDependency> Dependencies { get; private set; }
	}
}
