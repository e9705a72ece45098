/*
 * Typed front end for LoadSchema: selector expressions become property names, and calls chain by
 * returning the same schema.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Loading
{
	public class LoadSchema<TData> : LoadSchema
	{
		public static readonly LoadSchema<TData> Default = new LoadSchema<TData>();

		public LoadSchema()
		{

		}

		public LoadSchema(IDictionary<string, LoadSchemaItem> properties)
			: base(properties)
		{
		}

		public override Type Target
		{
			get { return typeof(TData); }
		}

		public LoadSchema<T> For<T>() where T : TData
		{
			return FindOrCreateSchema<T>();
		}

		public LoadSchema<TData> Load(Expression<Func<TData, object>> selector)
		{
			// The nested schema is Default, so the property adds no sub-paths. Because T is object
			// here, isCollection is always false.
			return Load(selector, () => LoadSchema.Default);
		}

		public LoadSchema<TData> Load<T>(Expression<Func<TData, T>> selector, Func<LoadSchema> schema)
		{
			// Any IEnumerable counts as a collection, string included.
			var isCollection = typeof(IEnumerable).IsAssignableFrom(typeof(T));

			Load(selector.GetSelectedMemberName(), schema, isCollection);

			return this;
		}
	}
}
