/*
 * Pairs a value with its cache policy and compares instances by both.
 */
using System;
using System.Collections.Generic;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Web.Query.Cache;

namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	/// <summary>
	/// Store the value together with its cache policy.
	/// </summary>
	public class ValueContext
	{
		#region Constructor
		public ValueContext(object value, CachePolicy cachePolicy)
		{
			this.Value = value;
			this.CachePolicy = cachePolicy;
		}
		#endregion

		#region Public properties
		public object Value
		{
			get;
			private set;
		}

		public CachePolicy CachePolicy
		{
			get;
			private set;
		}
		#endregion

		#region Equality
		public override int GetHashCode()
		{
			// Hashes only the policy, so equal contexts hash alike, and contexts that differ only
			// in value share a hash.
			return this.CachePolicy.GetHashCode();
		}

		private static readonly Func<ValueContext, IEnumerable<object>> Fields = obj => new object[] { obj.Value, obj.CachePolicy };

		public override bool Equals(object obj)
		{
			// Compares the two fields listed in Fields, value and policy.
			return this.Equality().Equal(obj, Fields);
		}
		#endregion
	}
}
