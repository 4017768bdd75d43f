using System;

namespace EcmaDoc.Core
{
	/// <remarks>Internal use only.</remarks>
	public class OperationStepAttribute : Attribute
	{
	}
}
