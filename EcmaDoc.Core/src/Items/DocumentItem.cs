/*
 * Represents a document node that keeps its own namespaces in a name-keyed MemberDictionary, with
 * its name, XML item name and page URL all taken from FullName. AddNamespace either returns the
 * existing entry for a name, filling in a comment only when it has none, or creates a
 * NamespaceItem with this document as parent and registers it.
 */
using System.IO;

namespace EcmaDoc.Core.Items
{
    public class DocumentItem : CodeItem
    {
        #region Constructors
        public DocumentItem(CodeItem parentItem, string name)
            : this(parentItem, name, (Comment)null)
        {
        }

		/// <summary>
		/// The comment is built only after the item exists, because Comment.Create needs the owner
		/// (parsing reads OwnerMember.Config); a null or empty string leaves Comment null.
		/// </summary>
		public DocumentItem(CodeItem parentItem, string name, string commentString)
			: this(parentItem, name, (Comment)null)
		{
			this.Comment = Comment.Create(commentString, this);
		}

		public DocumentItem(CodeItem parentItem, string name, Comment comment)
			: base(parentItem, name, comment)
		{
			this.ItemType = ItemType.Document;
            Namespaces = new MemberDictionary();
        }
        #endregion Constructors

        #region Properties
        public override string Name
        {
            get { return FullName; }
        }

        public override string Url
        {
            get
            {
                // The file name is the sanitised full name followed by the project's configured
                // extension.
                string FileExtension = OwnerProject.Info.FileExtension;
                string FileName = GetValidFileName(Name);

				return FileName + FileExtension;
            }
        }

        public override string XmlItemName
        {
            get { return FullName; }
        }

		/// <summary>Gets collection of namespace objects in the project.</summary>
		public MemberDictionary Namespaces { get; private set; }
		#endregion Properties

		#region Methods
		public NamespaceItem AddNamespace(string name)
        {
            return AddNamespace(name, (string)null);
        }

        public NamespaceItem AddNamespace(string name, string comment)
        {
            // An existing comment is never replaced; a new one is created from the string only
            // when the existing namespace has none and the string is non-empty.
            if (Namespaces.ContainsKey(name))
            {
                var Member = Namespaces[name];
                if (Member.Comment == null && !string.IsNullOrEmpty(comment))
                    Member.Comment = Items.Comment.Create(comment, Member);

                return (NamespaceItem)Member;
            }

            var Namespace = new NamespaceItem(this, name, comment);
            Namespaces.Add(name, Namespace);
            return Namespace;
        }
		#endregion Methods
	}
}
