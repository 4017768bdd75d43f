namespace EcmaDoc.Core
{
	using System;

	/// <summary>
	/// Represents flags applying to a token match.
	/// </summary>
	[Flags]
	public enum MatchFlags
	{
		/// <summary>
		/// Specifies an undefined flag.
		/// </summary>
		None = 0x0,

		/// <summary>
		/// Indicates that the match is in a function or block scope.
		/// </summary>
		Private = 0x01,

		/// <summary>
		/// Indicates that the match is in a literal block.
		/// </summary>
		Literal = 0x02,

		/// <summary>
		/// Indicates that the match is on a prototype object.
		/// </summary>
		Prototype = 0x04
	}
}
