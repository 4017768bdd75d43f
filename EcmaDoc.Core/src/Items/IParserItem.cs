namespace EcmaDoc.Core.Items
{
	using System.Xml;

	/// <summary>
	/// Defines a method for serializing ECMAScript items.
	/// </summary>
	public interface IParserItem
	{
		/// <summary>
		/// Converts this object to an XML representation of itself.
		/// </summary>
		/// <param name="document">The XML document the content will be applied to.</param>
		/// <returns>The converted object.</returns>
		XmlElement ToXml(XmlDocument document);
	}
}
