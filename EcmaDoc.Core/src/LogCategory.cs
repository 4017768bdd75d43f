namespace EcmaDoc.Core
{
	/// <summary>
	/// Represents severity levels of log entries.
	/// </summary>
	public enum LogCategory
	{
		/// <summary>
		/// Specifies a debug-only log entry.
		/// </summary>
		Debug = 1,

		/// <summary>
		/// Specifies an informational log entry.
		/// </summary>
		Info = 2,

		/// <summary>
		/// Specifies a warning.
		/// </summary>
		Warning = 3,

		/// <summary>
		/// Specifies an error.
		/// </summary>
		Error = 4,

		/// <summary>
		/// Spedifies a fatal error.
		/// </summary>
		Fatal = 5
	}
}
