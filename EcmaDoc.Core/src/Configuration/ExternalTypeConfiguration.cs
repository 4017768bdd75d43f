/*
 * Collects the external type entries under a configuration element. It looks up, by type name or
 * alias, the named links that belong to one type.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;

namespace EcmaDoc.Core.Configuration
{
	internal class ExternalTypeConfiguration
	{
		public ExternalTypeConfiguration(XmlNode configElement)
		{
			this.Types = new List<ExternalTypeInfo>();
			// A null element, which ParserConfig passes when a config has no c:types node, leaves
			// the list empty.
			if (configElement != null)
			{
				var ts = configElement.SelectNodes("c:type", ParserConfig.NamespaceManager);
				foreach (XmlElement t in ts)
				{
					this.Types.Add(new ExternalTypeInfo(t));
				}
			}
		}

		public List<ExternalTypeInfo> Types { get; private set; }

		public Dictionary<string, string> GetTypeUrl(string typeName)
		{
			Dictionary<string, string> types = new Dictionary<string, string>();
			// The first entry whose name or any alias matches exactly is used; later entries with
			// the same name are never consulted.
			ExternalTypeInfo type =
				Types.Where(t => t.Name == typeName || t.Aliases.Contains(typeName))
					.FirstOrDefault();
			if (type != null)
			{
				// Dictionary.Add throws if two links of one type share a name. An unknown type
				// yields an empty dictionary.
				type.Links.ForEach(l => types.Add(l.Name, l.Url));
			}
			return types;
		}
	}
}
