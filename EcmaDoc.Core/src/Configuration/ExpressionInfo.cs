/*
 * Holds one named regular expression read from a parser configuration element, together with its
 * handler name and description. It compiles the pattern once on construction and can write itself
 * back out as XML in the same shape it was read from.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;

namespace EcmaDoc.Core.Configuration
{
	internal class ExpressionInfo
	{
		public ExpressionInfo(XmlElement infoNode)
		{
			this.Name = infoNode.GetAttribute("name");
			this.HandlerName = infoNode.GetAttribute("handler");
			this.Description = infoNode.GetAttribute("description");
			// The element must have a c:rxp child in the config namespace, and that child's text
			// is the pattern.
			this.ExpressionText = infoNode.SelectSingleNode("c:rxp", ParserConfig.NamespaceManager).InnerText;
			// The pattern is trimmed and compiled with IgnorePatternWhitespace, so whitespace in
			// the pattern is ignored. An invalid pattern makes the Regex constructor throw
			// ArgumentException here, while the config loads.
			this.Expression = new Regex(this.ExpressionText.Trim(), RegexOptions.IgnorePatternWhitespace);
		}

		public string Name { get; private set; }
		public string HandlerName { get; private set; }
		public string Description { get; private set; }
		public string ExpressionText { get; private set; }
		public Regex Expression { get; private set; }
		public override string ToString()
		{
			return this.Name + ": " + this.HandlerName;
		}

		internal XmlElement ToXml(XmlDocument ownerDoc)
		{
			XmlElement node = ownerDoc.CreateElement("expression", ParserConfig.EcmaDocNamespace);
			node.SetAttribute("name", this.Name);
			node.SetAttribute("handler", this.HandlerName);
			node.SetAttribute("description", this.Description);
			XmlNode rxp = node.AppendChild(ownerDoc.CreateElement("rxp", ParserConfig.EcmaDocNamespace));
			// The pattern goes into a CDATA section, so characters such as < and & in it need no
			// escaping.
			rxp.AppendChild(ownerDoc.CreateCDataSection(this.ExpressionText));
			return node;
		}
	}
}
