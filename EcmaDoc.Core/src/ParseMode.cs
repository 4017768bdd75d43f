namespace EcmaDoc.Core
{
	/// <summary>
	/// Defines how blocks are parsed when extracting object patterns or signatures.
	/// </summary>
	public enum ParseMode
	{
		/// <summary>
		/// Blocks are collapsed and parsed based on global patterns and signatures.
		/// </summary>
		Global = 0x1,
		
		/// <summary>
		/// Blocks are parsed based on function and scaped-function rules.
		/// </summary>
		FunctionPublic = 0x2,

		/// <summary>
		/// Block are parsed based on constructor and nested constructor rules.
		/// </summary>
		FunctionConstructor = 0x3,

		/// <summary>
		/// Blocks are parsed based on literal and expando-literal rules.
		/// </summary>
		Literal = 0x4
	}
}
