/*
 * Exception type for configuration errors, carrying a message and optionally the exception that
 * caused it.
 */
using System;

namespace EcmaDoc.Core.Configuration
{
	public class ConfigurationException : Exception
	{
		public ConfigurationException(string message)
			: base(message)
		{
		}
		public ConfigurationException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
