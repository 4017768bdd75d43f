namespace EcmaDoc.Core
{
	/// <summary>
	/// Specifies a log format.
	/// </summary>
	public enum LogFormat
	{
		/// <summary>
		/// Specifies that the log is in plain-text format.
		/// </summary>
		Text,

		/// <summary>
		/// Specifies that the log is in formatted html.
		/// </summary>
		Html
	}
}
