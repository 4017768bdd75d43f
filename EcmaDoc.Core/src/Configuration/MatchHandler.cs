namespace EcmaDoc.Core.Configuration
{
	/// <summary>
	/// Represents the handler for a parsing token match.
	/// </summary>
	internal delegate void MatchHandler(ParseContext context);
}
