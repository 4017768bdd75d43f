/*
 * Holds a function's return type, an optional link for that type and its description, and writes
 * them as one returns element of the given document.
 */
namespace EcmaDoc.Core.Items
{
	using System;
	using System.Xml;

	/// <summary>
	/// The return value of a function: its type and description.
	/// </summary>
	public class ReturnItem : IParserItem
	{
		public ReturnItem(string type, string description)
		{
			Type = type;
			Description = description;
		}

		public string Type { get; set; }

		public string TypeUrl { get; set; }

		public string Description { get; set; }

		public XmlElement ToXml(XmlDocument ownerDoc)
		{
			if (ownerDoc == null)
			{
				throw new ArgumentNullException("ownerDoc");
			}

			// Each attribute is written only when its value is non-empty, so a return with no
			// type, link or description gives a bare returns element; a null ownerDoc throws
			// before anything is created.
			XmlElement node = ownerDoc.CreateElement("returns");
			if (!string.IsNullOrEmpty(Type))
			{
				node.SetAttribute("type", Type);
			}
			if (!string.IsNullOrEmpty(TypeUrl))
			{
				node.SetAttribute("typeUrl", TypeUrl);
			}
			if (!string.IsNullOrEmpty(Description))
			{
				node.SetAttribute("description", Description);
			}
			return node;
		}
	}
}
