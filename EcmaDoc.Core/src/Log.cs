namespace EcmaDoc.Core
{
	using log4net;

	/// <summary>
	/// Writes log entries through log4net at the level that the given category names.
	/// </summary>
	public static class Log
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(Log).FullName);

		/// <summary>
		/// Writes a debug entry.
		/// </summary>
		public static void WriteLine(string format, params object[] args)
		{
			WriteLine(LogCategory.Debug, format, args);
		}

		/// <summary>
		/// Writes an entry at the level of the given category.
		/// </summary>
		public static void WriteLine(LogCategory category, string format, params object[] args)
		{
			switch (category)
			{
				case LogCategory.Debug: log.DebugFormat(format, args); break;
				case LogCategory.Info: log.InfoFormat(format, args); break;
				case LogCategory.Warning: log.WarnFormat(format, args); break;
				case LogCategory.Error: log.ErrorFormat(format, args); break;
				default: log.FatalFormat(format, args); break;
			}
		}
	}
}
