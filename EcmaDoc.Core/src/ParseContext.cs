namespace EcmaDoc.Core
{
	using System.Text.RegularExpressions;
	using EcmaDoc.Core.Items;

	/// <summary>
	/// Carries the parser, the parse mode and the item being filled to each match handler, with
	/// the expression and match that the handler is called for.
	/// </summary>
	internal class ParseContext
	{
		public ParseContext(Parser parser, ParseMode mode, CodeItem item)
		{
			this.Parser = parser;
			this.Mode = mode;
			this.Object = item;
		}

		public Parser Parser { get; private set; }

		public ParseMode Mode { get; private set; }

		public CodeItem Object { get; private set; }

		public Regex Regex { get; set; }

		public Match Match { get; set; }
	}
}
