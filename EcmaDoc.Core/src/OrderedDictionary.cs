namespace EcmaDoc.Core
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// A dictionary whose keys and values are enumerated in the order in which they were added.
	/// </summary>
	public class OrderedDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

		private readonly List<TKey> keys = new List<TKey>();

		public int Count
		{
			get { return keys.Count; }
		}

		public IList<TKey> Keys
		{
			get { return keys.AsReadOnly(); }
		}

		public IEnumerable<TValue> Values
		{
			get { return keys.Select(key => items[key]); }
		}

		public TValue this[TKey key]
		{
			get { return items[key]; }
		}

		public void Add(TKey key, TValue value)
		{
			items.Add(key, value);
			keys.Add(key);
		}

		public bool ContainsKey(TKey key)
		{
			return items.ContainsKey(key);
		}
	}
}
