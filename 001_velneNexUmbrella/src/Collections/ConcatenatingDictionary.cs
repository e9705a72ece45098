using System.Collections.Generic;

namespace velneNex.Umbrella.Collections
{
	/// <summary>
	/// A dictionary where setting a key that is already there joins the new value to the old one with the separator.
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
	}
}
