/*
 * A composite key whose hash and equality both come from its Items array, for use as a dictionary
 * or cache key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella
{
	public class Key
	{
		public Key(params object[] items)
		{
			Items = items;
		}

		public Key(IEnumerable items)
			: this(items.ToObjectArray())
		{

		}

		public object[] Items { get; private set; }

		public override int GetHashCode()
		{
			return this.Equality().GetHashCode(Fields);
		}

		public override bool Equals(object obj)
		{
			return this.Equality().Equal(obj, Fields);
		}

		/// <summary>
		/// Both overrides share this selector, so hashing and equality read the same items.
		/// </summary>
		private static readonly Func<Key, IEnumerable<object>> Fields = item => item.Items;
	}
}
