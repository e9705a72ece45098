/*
 * Pairs a nested-schema factory with a flag marking collection properties.
 */
using System;

namespace velneNex.Umbrella.Loading
{
	public class LoadSchemaItem
	{
		public Func<LoadSchema> Schema { get; set; }

		public bool IsCollection { get; set; }
	}
}
