/*
 * Reads one link element: the name attribute becomes Name and the element's whole text becomes
 * Url, which ExternalTypeConfiguration returns keyed by Name.
 */
using System;
using System.Xml;

namespace EcmaDoc.Core.Configuration
{
	internal class LinkInfo
	{
		public LinkInfo(XmlElement infoElement)
		{
			if (infoElement == null)
				throw new ArgumentNullException("infoElement");
			this.Name = infoElement.GetAttribute("name");
			this.Url = infoElement.InnerText;
		}

		public string Name { get; private set; }
		public string Url { get; private set; }
	}
}
