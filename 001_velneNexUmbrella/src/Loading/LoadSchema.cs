/*
 * Describes which related properties to load as a tree. Each property name maps to an item whose
 * delegate yields the nested schema, and Paths flattens the tree into dotted paths. Schemas made
 * for derived types share the parent's dictionary, so all of them see the same entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace velneNex.Umbrella.Loading
{
	public class LoadSchema
	{
		public static readonly LoadSchema Default = new LoadSchema();

		/// <summary>
		/// Paths leaves out properties whose schema is this one, along with everything below them.
		/// </summary>
		public static readonly LoadSchema Key = new LoadSchema { IsKey = true };
		private IDictionary<string, LoadSchemaItem> properties;

		public LoadSchema()
			: this(new Dictionary<string, LoadSchemaItem>())
		{

		}

		private List<LoadSchema> schemas = new List<LoadSchema>();

		public LoadSchema(IDictionary<string, LoadSchemaItem> properties)
		{
			this.properties = properties;
		}

		public bool IsKey { get; private set; }

		public virtual Type Target
		{
			get { return null; }
		}



		public LoadSchema FindSchemaFor(string propertyName)
		{
			var item = FindFor(propertyName);

			return item != null && item.Schema != null
				? item.Schema()
				: null;
		}

		public LoadSchemaItem FindFor(string propertyName)
		{
			LoadSchemaItem item;

			properties.TryGetValue(propertyName, out item);

			return item;
		}

		public IEnumerable<string> Paths
		{
			get
			{
				// Example: Author mapped to Default and Tags mapped to a schema holding Owner
				// yields Author, Tags, Tags.Owner. Schema is invoked here without a null check.
				return properties.SelectMany(x =>
					{
						var names = new List<string>();
						var schema = x.Value.Schema();
						if (!schema.IsKey)
						{
							names.Add(x.Key);
							names.AddRange(schema.Paths.Select(p => x.Key + "." + p));
						}
						return names;
					});
			}
		}

		protected LoadSchema<T> FindOrCreateSchema<T>()
		{
			var schema = schemas.SingleOrDefault(x => x.Target == typeof(T));

			if (schema == null)
			{
				// The new schema shares this dictionary, so entries added through it appear here
				// too.
				schema = new LoadSchema<T>(properties);
				schemas.Add(schema);
			}

			return schema as LoadSchema<T>;
		}

		protected void Load(string propertyName, Func<LoadSchema> schema, bool isCollection)
		{


			// Dictionary.Add throws on a repeated property name.
			properties.Add(propertyName, new LoadSchemaItem { Schema = schema, IsCollection = isCollection });
		}
	}
}
