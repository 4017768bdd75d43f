namespace EcmaDoc.Core
{
	/// <summary>
	/// Describes the method used to locate a comment from source input.
	/// </summary>
	public enum CommentType
	{
		/// <summary>
		/// Specifies that the comment is a global file comment.
		/// </summary>
		File,

		/// <summary>
		/// Specifies that the comment is a local, preceding context comment.
		/// </summary>
		Context,

		/// <summary>
		/// Specifies that the comment is a local comment preceding a comma or end-of-line.
		/// </summary>
		Item,
	}
}
