/*
 * A string-keyed dictionary of code items that raises Changed after Add, Clear and Remove, and can
 * count or list its items together with their nested members.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EcmaDoc.Core.Items
{
	public class MemberDictionary : Dictionary<string, CodeItem>
	{
		#region Events
		public event EventHandler Changed;
		#endregion Events

		#region Properties
		/// <summary>Gets a recursively determined member count.</summary>
		public int MemberCountRecursive
		{
			get
			{
				// Direct entries plus each entry's own recursive count: two items that each report
				// 3 give 2 + 6 = 8.
				return Count + this.Values.Sum(ctx => ctx.MemberCountRecursive);
			}
		}

		/// <summary>
		/// Gets the recursively determined sum of member items of all members and child members.
		/// </summary>
		public List<CodeItem> MembersRecursive
		{
			get
			{
				List<CodeItem> Items = new List<CodeItem>();
				Items.AddRange(this.Values);

				foreach (var member in this.Values)
					Items.AddRange(member.MembersRecursive);

				return Items;
			}
		}
		#endregion Properties

		#region Methods
		/// <summary>
		/// These methods hide rather than override the base ones, so calls made through a
		/// Dictionary&lt;string, CodeItem&gt; reference or the indexer setter do not raise Changed.
		/// </summary>
		public new void Add(string key, CodeItem codeItem)
		{
			base.Add(key, codeItem);
			FireChangedEvent();
		}

		public new void Clear()
		{
			base.Clear();
			FireChangedEvent();
		}

		public new void Remove(string key)
		{
			// Changed fires even when the key was absent and nothing was removed.
			base.Remove(key);
			FireChangedEvent();
		}

		public override string ToString()
		{
			return string.Format("Count = {0}", Count);
		}
		#endregion Methods

		#region Privates
		private void FireChangedEvent()
		{
			// With no subscribers the event is null and nothing is raised.
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}
		#endregion Privates
	}
}
