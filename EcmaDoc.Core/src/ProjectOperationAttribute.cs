namespace EcmaDoc.Core
{
	using System;

	/// <summary>
	/// Represents an attribute applied to a method that can be called as part of an operation.
	/// </summary>
	public class ProjectOperationAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the ProjectOperationAttribute class.
		/// </summary>
		/// <param name="name">The friendly name of the operation.</param>
		public ProjectOperationAttribute(string name)
		{
			// The name identifies the operation a marked method belongs to.
			this.Name = name;
		}

		/// <summary>
		/// Gets or sets the friendly name of the operation.
		/// </summary>
		public string Name { get; private set; }
	}
}
