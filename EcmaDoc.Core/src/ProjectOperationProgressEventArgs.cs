namespace EcmaDoc.Core
{
	using System;
	using System.Linq;

	/// <summary>
	/// Represents the progress made for a particular <see cref="EcmaDoc.Core.ProjectOperation"/>.
	/// </summary>
	public class ProjectOperationProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Specifies the ProjectOperation associated with this instance.
		/// </summary>
		private readonly ProjectOperation operation;

		/// <summary>
		/// Initializes a new instance of the ProjectOperationProgressEventArgs class.
		/// </summary>
		/// <param name="projectName">The name of the project.</param>
		/// <param name="operation">The ProjectOperation being executed.</param>
		public ProjectOperationProgressEventArgs(string projectName, ProjectOperation operation)
		{
			this.operation = operation;

			this.ProjectName = projectName;
			// Progress starts at the first step; StepNumber is the 1-based form for display.
			this.StepIndex = 0;
		}

		/// <summary>
		/// Gets whether the entire operation is complete.
		/// </summary>
		public bool Complete { get; internal set; }

		/// <summary>
		/// Gets the index of the current step.
		/// </summary>
		public int StepIndex { get; internal set; }

		/// <summary>
		/// Gets the step number for the current step.
		/// </summary>
		public int StepNumber { get { return StepIndex + 1; } }

		/// <summary>
		/// Gets the number of steps involved in the current operation.
		/// </summary>
		public int StepCount { get { return operation.Steps.Count; } }

		/// <summary>
		/// Gets the name of the current operation.
		/// </summary>
		public string OperationName { get { return operation.Name; } }

		/// <summary>
		/// Gets the name of the current object being operated on, such as a file, method, type, etc.
		/// </summary>
		public string ObjectName { get; internal set; }

		/// <summary>
		/// Gets the name of the current project.
		/// </summary>
		public string ProjectName { get; private set; }

		/// <summary>
		/// Gets the current step's name.
		/// </summary>
		public string CurrentStepName { get { return operation.Steps.Keys.ToList()[StepIndex]; } }

		/// <summary>
		/// Gets the percentage of progress made on the entire operation.
		/// </summary>
		public int PercentDoneOperationTotal
		{
			// Each step gets an equal share of 100. For 4 steps at index 2 with the step at 50%:
			// 2*25 + 50*0.25 = 62.5, rounded to 62 by Convert.ToInt32's banker's rounding.
			get
			{
				// With zero steps this divides by zero; as a float that gives infinity or NaN, not
				// an exception.
				float stepFraction = (100f / StepCount);
				float percent = (StepIndex * stepFraction) + (PercentDoneOperationStep * (stepFraction / 100));

				// Capped because a step percentage above 100 or an index past the last step would
				// otherwise report more than 100.
				if (percent > 100) return 100;

				return Convert.ToInt32(percent);
			}
		}

		/// <summary>
		/// Gets the percentage of progress made on the current step, from 0 to 100.
		/// </summary>
		public int PercentDoneOperationStep { get; internal set; }

		/// <summary>
		/// Gets the percentage of progress made on the current file being operated on, from 0 to 100.
		/// </summary>
		public int PercentDoneCurrentFile { get; internal set; }
	}
}
