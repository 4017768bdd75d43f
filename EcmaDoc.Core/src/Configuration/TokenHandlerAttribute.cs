/*
 * Marks a static method in Handlers as a token handler; ParserConfig.TokenHandlers finds it by
 * reflection and keys it by Name.
 */
using System;

namespace EcmaDoc.Core.Configuration
{
	[AttributeUsage(AttributeTargets.Method)]
	public class TokenHandlerAttribute : Attribute
	{
		public TokenHandlerAttribute(string name)
		{
			this.Name = name;
		}

		public string Name { get; private set; }
	}
}
