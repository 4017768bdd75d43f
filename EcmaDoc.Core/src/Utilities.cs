using System.IO;
using System.Reflection;

namespace EcmaDoc.Core
{
	using System;

	/// <summary>
	/// Provides various utility functions.
	/// </summary>
	public static class Utilities
	{
		/// <summary>
		/// Gets the full path to the executing application.
		/// </summary>
		public static string ApplicationPath
		{
			// CodeBase is a file URI; its local path is the assembly's file on any system.
			get { return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath); }
		}

		/// <summary>
		/// Expands a relative path to a full path relative to the current application.
		/// </summary>
		/// <param name="relativePath">The relative path to expand.</param>
		/// <returns>A full path expanded relative to the application folder.</returns>
		public static string ExpandPath(string relativePath)
		{
			if (string.IsNullOrEmpty(relativePath))
				throw new ArgumentNullException("relativePath");

			if (Path.IsPathRooted(relativePath))
				return relativePath;

			string path = Path.Combine(ApplicationPath, relativePath);

			// An existing file or folder is normalized to its full path; a missing one is returned
			// combined but unnormalized.
			if (File.Exists(path))
				return new FileInfo(path).FullName;
			if (Directory.Exists(path))
				return new DirectoryInfo(path).FullName;

			return path;
		}
	}
}
