/*
 * Represents a namespace whose name, expanded name and XML item name all equal FullName, and whose
 * page URL is "N." plus the sanitised name and the project extension. AddMember folds every
 * non-private visibility into Public and treats a member with the namespace's own raw name as the
 * namespace itself rather than a child, and ToXml adds a sort key that places "global" first.
 */
using System.Xml;

namespace EcmaDoc.Core.Items
{
    public class NamespaceItem : CodeItem
    {
        #region Constructors
        public NamespaceItem(CodeItem parentItem, string name)
            : this(parentItem, name, (Comment)null)
        {
        }

		public NamespaceItem(CodeItem parentItem, string name, string commentString)
			: this(parentItem, name, (Comment)null)
		{
			this.Comment = Comment.Create(commentString, this);
		}

		public NamespaceItem(CodeItem parentItem, string name, Comment comment)
			: base(parentItem, name, comment)
        {
            this.ItemType = ItemType.Namespace;
        }
        #endregion Constructors

        #region Properties
        public override string Url
        {
            get
            {
                string FileExtension = OwnerProject.Info.FileExtension;
                string FileName = GetValidFileName(Name);

                return "N." + FileName + FileExtension;
            }
        }

        public override string Name
        {
            get { return FullName;  }
        }

        public override string NamePrefix
        {
            get { return string.Empty; }
        }

        public override string ExpandedName
        {
            get { return FullName; }
        }

        public override string XmlItemName
        {
            get { return FullName; }
        }
        #endregion Properties

        #region Methods
        public override CodeItem AddMember(string memberName, Visibility visibility, CodeItem member)
        {
            // Instance, Prototype and Static members are all filed as Public inside a namespace.
            if (visibility != Visibility.Private)
                visibility = Visibility.Public;

            // A member with the same raw name is not stored; if the namespace has no comment it
            // takes one rebuilt from the member's raw string, so the new comment is owned and
            // token-processed by this namespace, and this namespace is returned instead.
            if (member.RawName == RawName)
            {
                if (Comment == null && member.Comment != null)
                {
                    Comment = Items.Comment.Create(member.Comment.RawString, this);
                }

                return this;
            }

            return base.AddMember(memberName, visibility, member);
        }

        internal override XmlElement ToXml(XmlDocument document, bool processChildren)
        {
            XmlElement NamespaceNode = base.ToXml(document, processChildren);

            /* The global namespace is sorted before all others */
            NamespaceNode.SetAttribute("sort", Name == "global" ? "1" : "2");
            return NamespaceNode;
        }
		#endregion Methods
    }
}
