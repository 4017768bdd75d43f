namespace EcmaDoc.Core
{
	/// <summary>
	/// Specifies a type that defines how objects are grouped in a generated documentation set.
	/// </summary>
	public enum GroupMembersBy
	{
		/// <summary>
		/// Specifies a type that indicates that objects should not be grouped in a generated documentation set.
		/// </summary>
		None,

		/// <summary>
		/// Specifies a type that indicates that objects should be grouped by type in a generated documentation set.
		/// </summary>
		Type
	}
}
