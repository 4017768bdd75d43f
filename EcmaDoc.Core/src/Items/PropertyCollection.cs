namespace EcmaDoc.Core.Items
{
	using System.Collections.Generic;

	/// <summary>
	/// Maps a property name to the properties of that name that an item holds.
	/// </summary>
	public class PropertyCollection : Dictionary<string, List<ItemProperty>>
	{
		/// <summary>
		/// Returns true if a property equal to the given one is held under the given name.
		/// </summary>
		public bool Contains(string name, ItemProperty property)
		{
			return ContainsKey(name) && this[name].Contains(property);
		}
	}
}
