using System.Collections.Generic;
using System.Linq;

namespace velneNex.Umbrella.Collections
{
	/// <summary>
	/// A dictionary where setting a key that is already there joins the new value to the old one with the separator;
	/// as a collection of pairs, it gives each joined value as a pair of its own.
	/// </summary>
	public class ConcatenatingDictionary : Dictionary<string, string>, IDictionary<string, string>
	{
		private readonly char _separator;

		public ConcatenatingDictionary(char separator)
		{
			_separator = separator;
		}

		string IDictionary<string, string>.this[string key]
		{
			get { return this[key]; }
			set
			{
				string existing;
				this[key] = TryGetValue(key, out existing) ? existing + _separator + value : value;
			}
		}

		int ICollection<KeyValuePair<string, string>>.Count
		{
			get { return Pairs.Count(); }
		}

		void ICollection<KeyValuePair<string, string>>.CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
		{
			Pairs.ToArray().CopyTo(array, arrayIndex);
		}

		IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator()
		{
			return Pairs.GetEnumerator();
		}

		private IEnumerable<KeyValuePair<string, string>> Pairs
		{
			get
			{
				// The dictionary's own enumerator: one pair per key.
				foreach (var pair in this)
				{
					foreach (var value in (pair.Value ?? string.Empty).Split(_separator))
					{
						yield return new KeyValuePair<string, string>(pair.Key, value);
					}
				}
			}
		}
	}
}
