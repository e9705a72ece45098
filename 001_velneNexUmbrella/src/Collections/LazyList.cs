/*
 * Defers creating its list until first use: the Target getter calls Factory when no target is set
 * and keeps the result.
 */
using System;
using System.Collections.Generic;
namespace velneNex.Umbrella.Collections
{
	public class LazyList<T> : ListDecorator<T>
	{
		public Func<IList<T>> Factory
		{
			get;
			private set;
		}
		public override ICollection<T> Target
		{
			get
			{
				ICollection<T> result;
				if ((result = base.Target) == null)
				{
					// If Factory returns null, or Target is set back to null, the next access
					// calls Factory again.
					result = (base.Target = this.Factory());
				}

				return result;

			}
			set
			{
				base.Target = value;
			}
		}
		public LazyList(Func<IList<T>> factory) : base(null)
		{
			this.Factory = factory;
		}
	}
}
