/*
 * Reads one external type element: its name attribute, a comma-separated alias list, and each
 * c:link child as a LinkInfo.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace EcmaDoc.Core.Configuration
{
	internal class ExternalTypeInfo
	{
		public ExternalTypeInfo(XmlElement infoElement)
		{
			if (infoElement == null)
				throw new ArgumentNullException("infoElement");
			this.Name = infoElement.GetAttribute("name");
			// A missing attribute reads as an empty string and so gives no aliases. Spaces around
			// commas are kept, e.g. "a,, b" yields "a" and " b", so " b" will not match a lookup
			// for "b".
			this.Aliases = new List<string>(infoElement.GetAttribute("aliases").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
			this.Links = new List<LinkInfo>();
			var links = infoElement.SelectNodes("c:link", ParserConfig.NamespaceManager);
			foreach (XmlElement linkElement in links)
			{
				this.Links.Add(new LinkInfo(linkElement));
			}
		}

		public string Name { get; private set; }
		public List<string> Aliases { get; private set; }
		public List<LinkInfo> Links { get; private set; }

	}
}
