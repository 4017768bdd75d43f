namespace EcmaDoc.Core.Items
{
	/// <summary>
	/// One "@name value" part of a doc comment, not yet handled.
	/// </summary>
	public class Token
	{
		public Token(string name, string value)
		{
			// The "@" is dropped, as TokenInfo drops it from the names that Config.Tokens holds.
			this.Name = name.Replace("@", string.Empty);
			this.Value = value;
		}

		public string Name { get; private set; }

		public string Value { get; private set; }
	}
}
