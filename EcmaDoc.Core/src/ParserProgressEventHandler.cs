namespace EcmaDoc.Core
{
	/// <summary>
	/// Represents the handler for receiving parser progress data.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">A ParseProgressEventArgs object providing progress information.</param>
	public delegate void ParserProgressEventHandler(object sender, ParseProgressEventArgs e);
}
