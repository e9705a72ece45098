/*
 * Associates each owner object with one TValue, created with new() on first request, keying a
 * synchronized dictionary by weak references and matching owners by linear scan under the
 * dictionary's write lock.
 */
namespace velneNex.Umbrella.Collections
{
	using System.Linq;
	using System.Collections.Generic;
	using velneNex.Umbrella.Extensions;

	public class ConditionalWeakTableSlow<TKey, TValue>
		where TKey : class
		where TValue : class, new()
	{
		private SynchronizedDictionary<System.WeakReference, TValue> _source = new SynchronizedDictionary<System.WeakReference, TValue>();

		public TValue GetOrCreateValue(TKey owner)
		{
			TValue output = default(TValue);

			_source.Lock.Write(-1, s =>
					{
						var @remove = new List<System.WeakReference>();
						// FirstOrDefault stops at the first match, so dead references after it are
						// left for a later call.
						var keyWr = s.Keys.FirstOrDefault(r =>
						{
							if (r.Target == null)
							{
								@remove.Add(r);
							}
							return r.Target == owner;
						});
						s.RemoveKeys(@remove);

						if (keyWr != null)
						{
							output = s[keyWr];
							return true;
						}
						return false;
					},
					s =>
					{
						var value = new TValue();
						s[new System.WeakReference(owner)] = value;
						output = value;
					});
			return output;
		}
	}
}
