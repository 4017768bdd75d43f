/*
 * Marks a static method in Handlers as a match handler; ParserConfig.MatchHandlers finds it by
 * reflection and keys it by Name.
 */
using System;

namespace EcmaDoc.Core.Configuration
{
	[AttributeUsage(AttributeTargets.Method)]
	public class MatchHandlerAttribute : Attribute
	{
		public MatchHandlerAttribute(string name)
		{
			this.Name = name;
		}

		public string Name { get; private set; }
	}
}
