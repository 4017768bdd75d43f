/*
 * Holds a named property with text content and extra attributes, convertible to and from a
 * "property" XML element. The XML constructor copies every attribute except "name" into
 * Attributes, and ToXml writes the name, then only non-empty attributes, then the content.
 * Equality compares name, content and attributes by key and value, and the hash combines name,
 * content and attribute count so that equal instances hash alike.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using EcmaDoc.Core.Configuration;

namespace EcmaDoc.Core.Items
{
    public class ItemProperty : IParserItem
    {
        #region Fields
        internal const string NodeName = "property";
        #endregion Fields

        #region Constructors
        protected ItemProperty(XmlElement propertyElement)
        {
            Name = propertyElement.GetAttribute("name");
            Content = propertyElement.InnerText;

            Attributes = new Dictionary<string, string>();
            // The name attribute is skipped because it is already held in Name; XML attribute
            // names are unique, so Add cannot meet a duplicate key.
            foreach (XmlAttribute Attribute in propertyElement.Attributes)
            {
                if (Attribute.Name != "name")
                    Attributes.Add(Attribute.Name, Attribute.Value);
            }
        }

        public ItemProperty(string name, string content)
        {
            Name = name;
            Content = content;

            Attributes = new Dictionary<string, string>();
        }

        /// <summary>Attributes must not include the name attribute.</summary>
        public ItemProperty(string name, string content, NameValueCollection attributes)
            : this(name, content)
        {
            // NameValueCollection joins several values under one key with commas, so such a key
            // arrives as a single comma-separated string; a null collection throws here.
            foreach (string AttributeName in attributes.Keys)
            {
                /* We don't want to process keys that are the same as the property name */
                if (AttributeName == name)
                    continue;

                // An existing key is overwritten rather than added, which avoids the exception
                // Dictionary.Add raises on a duplicate.
                if (Attributes.ContainsKey(AttributeName))
                    Attributes[AttributeName] = attributes[AttributeName];
                else
                    Attributes.Add(AttributeName, attributes[AttributeName]);
            }
        }
        #endregion Constructors

        #region Properties
        /// <summary>Gets the name of the item property.</summary>
        public string Name { get; private set; }

        /// <summary>Gets the content of the item property.</summary>
        public string Content { get; private set; }

        /// <summary>Gets a list of unserialized attributes.</summary>
        public Dictionary<string, string> Attributes { get; private set; }
        #endregion Properties

        #region Methods
        public static ItemProperty Create(XmlElement propertyElement)
        {
            return new ItemProperty(propertyElement);
        }

        /// <summary>
        /// Converts this item property instance into a serialized XmlElement instance.
        /// </summary>
        public XmlElement ToXml(XmlDocument document)
        {
            XmlElement PropertyNode = document.CreateElement(NodeName);
            PropertyNode.SetAttribute("name", Name);

            // Empty-valued attributes are left out, so a property with attribute x set to "" comes
            // back from XML without x and no longer compares equal to the original.
            foreach (var Key in Attributes.Keys.Where(t => Attributes[t] != string.Empty))
                PropertyNode.SetAttribute(Key, Attributes[Key]);

            PropertyNode.InnerText = Content;
            return PropertyNode;
        }
        #endregion Methods

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The exact-type check means a subclass instance never equals an ItemProperty through
            // this overload.
            if (obj.GetType() != typeof(ItemProperty))
                return false;
            return Equals((ItemProperty)obj);
        }

        public bool Equals(ItemProperty property)
        {
            if (ReferenceEquals(null, property))
                return false;
            if (ReferenceEquals(this, property))
                return true;

            // Two empty attribute sets match; otherwise counts must agree and every key here must
            // exist there with the same value, which with equal counts and unique keys covers both
            // directions.
            bool equal = false;
            if (Attributes.Count == 0 && property.Attributes.Count == 0)
                equal = true;
            else if (Attributes.Count == property.Attributes.Count)
            {
                equal = true;
                foreach (var attribute in Attributes.Keys)
                    if (!property.Attributes.ContainsKey(attribute) || property.Attributes[attribute] != Attributes[attribute])
                    {
                        equal = false;
                        break;
                    }
            }

            return equal && property.Name == Name && property.Content == Content;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // 397 is an odd multiplier that spreads bits between the combined parts; unchecked
                // lets the products wrap instead of throwing on overflow.
                int result = (Name != null ? Name.GetHashCode() : 0);
                result = (result*397) ^ (Content != null ? Content.GetHashCode() : 0);
                // Uses the attribute count, not the dictionary reference, so equal instances with
                // separate attribute dictionaries hash alike.
                result = (result*397) ^ (Attributes != null ? Attributes.Count : 0);
                return result;
            }
        }
    }
}
