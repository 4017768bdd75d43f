/*
 * Describes one function argument by its name, type, optional type link and description, and
 * serializes it as an "argument" element.
 */
using System;
using System.Xml;

namespace EcmaDoc.Core.Items {
  public class Argument : IParserItem {
    public Argument(string name) {
      // When only a name is known, the type falls back to "Object".
      Name = name;
      Type = "Object";
    }

    public Argument(string name, string type, string description) {
      Name = name;
      Type = type;
      Description = description;
    }

    public string Name { get; set; }

    public string Type { get; set; }

    public string TypeUrl { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Throws on a null document. The name is always written, but type, typeUrl and description are
    /// left out when they are null or empty, so a null type from the three-argument constructor
    /// gives no type attribute.
    /// </summary>
    public XmlElement ToXml(XmlDocument ownerDoc) {
      if (ownerDoc == null) {
        throw new ArgumentNullException("ownerDoc");
      }

      XmlElement node = ownerDoc.CreateElement("argument");
      node.SetAttribute("name", Name);
      if (!string.IsNullOrEmpty(Type)) {
        node.SetAttribute("type", Type);
      }
      if (!string.IsNullOrEmpty(TypeUrl)) {
        node.SetAttribute("typeUrl", TypeUrl);
      }
      if (!string.IsNullOrEmpty(Description)) {
        node.SetAttribute("description", Description);
      }
      return node;
    }
  }
}
