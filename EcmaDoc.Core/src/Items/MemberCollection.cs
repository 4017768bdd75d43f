using System.Collections.Generic;
using System.Linq;

namespace EcmaDoc.Core.Items
{
	/// <summary>
	/// Always holds exactly these five visibility groups, so indexing by any of them never misses.
	/// </summary>
	public class MemberCollection : Dictionary<Visibility, MemberDictionary>
	{
		public MemberCollection()
		{
			Add(Visibility.Instance, new MemberDictionary());
			Add(Visibility.Prototype, new MemberDictionary());
			Add(Visibility.Public, new MemberDictionary());
			Add(Visibility.Private, new MemberDictionary());
			Add(Visibility.Static, new MemberDictionary());
		}

		#region Properties
		/// <summary>Gets the collection of public members.</summary>
		public MemberDictionary Public { get { return base[Visibility.Public]; } }

		/// <summary>Gets the collection of instance members.</summary>
		public MemberDictionary Instance { get { return base[Visibility.Instance]; } }

		/// <summary>Gets the collection of prototype members.</summary>
		public MemberDictionary Prototype { get { return base[Visibility.Prototype]; } }

		/// <summary>Gets the collection of private members.</summary>
		public MemberDictionary Private { get { return base[Visibility.Private]; } }

		/// <summary>Gets the collection of static members.</summary>
		public MemberDictionary Static { get { return base[Visibility.Static]; } }

		/// <summary>Gets the total member count.</summary>
		public int MemberCount
		{
			// Direct members only; MemberCountRecursive adds nested members of each member.
			get { return this.Values.Sum(dict => dict.Count); }
		}

		/// <summary>Gets the recursively determined total member count.</summary>
		public int MemberCountRecursive
		{
			get { return this.Values.Sum(dict => dict.MemberCountRecursive); }
		}

		/// <summary>Gets the non-recursive sum of member items of all grouped members.</summary>
		public List<CodeItem> Members
		{
			get
			{
				var Result = new List<CodeItem>();
				foreach (var dict in this.Values)
					Result.AddRange(dict.Values);

				return Result;
			}
		}

		/// <summary>Gets the recursively determined sum of member items of all grouped members.</summary>
		public List<CodeItem> MembersRecursive
		{
			get
			{
				var Result = new List<CodeItem>();
				foreach (var dict in this.Values)
					Result.AddRange(dict.MembersRecursive);

				return Result;
			}
		}
		#endregion Properties

		#region Overrides
		public override string ToString()
		{
			string s = string.Empty;
			int Count = 0;

			foreach (Visibility Key in Keys)
			{
				if (this[Key].Count == 0)
					continue;

				Count += this[Key].Count;
				// Builds for example "Count=3 : Public=2, Static=1", listing only non-empty
				// groups.
				s += (s != string.Empty ? ", " : ": ");
				s += string.Format("{0}={1}", Key, this[Key].Count);
			}

			return string.Format("Count={0} {1}", Count, s);
		}
		#endregion Overrides
	}
}
