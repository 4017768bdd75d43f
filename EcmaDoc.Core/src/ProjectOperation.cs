namespace EcmaDoc.Core
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Represents a single operation type that can be performed on a project.
	/// </summary>
	public class ProjectOperation
	{
		/// <summary>
		/// Initializes a new instance of the ProjectOperation class.
		/// </summary>
		/// <param name="name">The name of the operation.</param>
		/// <param name="steps">A list of steps, representing the invocations to attempt on items in this project to perform the operation.</param>
		public ProjectOperation(string name, IDictionary<string, Action> steps)
		{
			this.Name = name;
			// Steps are copied into an ordered dictionary so run order and step indexes follow the
			// source dictionary's enumeration order at construction.
			this.Steps = new OrderedDictionary<string, Action>();

			foreach (string step in steps.Keys)
				this.Steps.Add(step, steps[step]);
		}

		/// <summary>
		/// Gets the friendly name of the operation.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets a list of steps associated with this project operation.
		/// </summary>
		public OrderedDictionary<string, Action> Steps { get; private set; }
	}
}
