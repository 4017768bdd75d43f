namespace EcmaDoc.Core.Configuration
{
	using EcmaDoc.Core.Items;

	/// <summary>
	/// Represents a method that handles an item extracted from a token match.
	/// </summary>
	/// <param name="item">The item to build from the token.</param>
	/// <param name="match">The token match to be operated on.</param>
	public delegate void TokenHandler(CodeItem item, TokenMatch match);
}
