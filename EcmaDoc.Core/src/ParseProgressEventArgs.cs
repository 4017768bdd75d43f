namespace EcmaDoc.Core
{
	using System;

	/// <summary>
	/// Represents the progress the parser made on one file.
	/// </summary>
	public class ParseProgressEventArgs : EventArgs
	{
		public ParseProgressEventArgs(int percentDone, string fileName)
		{
			this.PercentDone = percentDone;
			this.FileName = fileName;
		}

		/// <summary>
		/// Gets the percentage of the file parsed, from 0 to 100.
		/// </summary>
		public int PercentDone { get; private set; }

		/// <summary>
		/// Gets the name of the file being parsed.
		/// </summary>
		public string FileName { get; private set; }
	}
}
