namespace EcmaDoc.Core
{
	using System;

	/// <summary>
	/// Specifies the various types of HTML pages used in output ECMAScript documentation.
	/// </summary>
	[Flags]
	public enum HtmlPageType
	{
		/// <summary>
		/// Specifies a no-value type.
		/// </summary>
		None = 0,

		/// <summary>
		/// Specifies an HTML document representing an ECMAScript value type.
		/// </summary>
		Object = 0x01,

		/// <summary>
		/// Specifies an HTML document representing the contents of an ECMAScript dot path.
		/// </summary>
		Namespace = 0x02,

		/// <summary>
		/// Specifies an HTML document representing a SourceDocument.
		/// </summary>
		Document = 0x04,
		
		/// <summary>
		/// Specifies an HTML document representing a project file.
		/// </summary>
		Project = 0x08,

		/// <summary>
		/// Specifies index files and documents.
		/// </summary>
		Index = 0x40,

		/// <summary>
		/// Specifies contents of types, namespaces, or members.
		/// </summary>
		Contents = 0x80,

		/// <summary>
		/// Specifies the default site page (such as index.html).
		/// </summary>
		Default = 0x100,

		/// <summary>
		/// Specifies all pages.
		/// </summary>
		All = 0x1FF
	}
}
