/*
 * Root item of a project: it has no parent, takes its name from ProjectInfo, keeps a list of
 * documents and holds namespaces in its public member group, with "global" created on
 * construction. Member lookup falls back to the global namespace, and FindNamespace drops trailing
 * dotted segments until a namespace matches. GenerateIndex flattens all members into an XML index
 * keyed by both short and full names, and ToXml puts a documents element ahead of the base output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using EcmaDoc.Core.Configuration;

namespace EcmaDoc.Core.Items
{
	/// <summary>
	/// Object that represents a project.
	/// </summary>
	public class ProjectItem : CodeItem
	{
		#region Constructors
		public ProjectItem(ProjectInfo projectInfo)
			: this(projectInfo, (Comment)null)
        {
        }

		/// <summary>
		/// Passing null as parent makes this the root of the item tree.
		/// </summary>
		public ProjectItem(ProjectInfo projectInfo, Comment comment)
			: base(null, projectInfo.Name, comment)
        {
			Info = projectInfo;
			ItemType = ItemType.Project;
			Documents = new List<DocumentItem>();
			// GlobalNamespace and the fallbacks in GetMember and FindNamespace depend on this
			// entry existing.
			AddNamespace("global");
		}
		#endregion Constructors
        

        #region Properties
        public List<DocumentItem> Documents { get; private set; }

        public ProjectInfo Info { get; private set; }

        public override string XmlItemName
        {
            get { return FullName; }
        }

        public override string Url
        {
            get { return Info.GetProjectFileName(HtmlPageType.Project, false); 
            }
        }
        
        /// <summary>Gets reference to the global namespace for this project. 
        /// </summary>
        public NamespaceItem GlobalNamespace
        {
            // The as cast yields null if the entry is missing or is not a NamespaceItem.
            get { return MemberGroups.Public["global"] as NamespaceItem; }
        }

        /// <summary>Gets collection of namespace objects in the project.</summary>
        public Dictionary<string, CodeItem> Namespaces
        {
            get { return PublicMembers; }
        }
		#endregion Properties

		#region Methods
		public DocumentItem AddDocument(DocumentItem document)
		{
			Documents.Add(document);
			return document;
		}

		public NamespaceItem AddNamespace(string name)
		{
			return AddNamespace(name, (Comment)null);
		}

        public NamespaceItem AddNamespace(string name, Comment comment)
		{
            if (MemberGroups[Visibility.Public].ContainsKey(name))
            {
                var Member = MemberGroups[Visibility.Public][name];
                // A non-null comment replaces any existing one on the namespace; a null one leaves
                // it unchanged.
                if (comment != null)
                    Member.Comment = comment;

                return (NamespaceItem)Member;
            }

            var LocalNamespace = new NamespaceItem(this, name, comment);
            MemberGroups[Visibility.Public].Add(name, LocalNamespace);
            return LocalNamespace;
		}

		/// <summary>
		/// Generates an index for known objects in the document and serializes them into an xml document, with the root node being: &lt;project name='[Object.FullNameProperty]' /&gt;
		/// </summary>
		public XmlDocument GenerateIndex(bool outputPrivates)
		{
            // With outputPrivates false, only items whose visibility is Private are dropped.
            var MembersList = (outputPrivates ? MembersRecursive : MembersRecursive.Where(i => i.Visibility != Visibility.Private));
            var IndexCache = new Dictionary<string, List<CodeItem>>();

			foreach (var Item in MembersList)
			{
				string Name = Item.Name;
				string FullName = Item.FullName;

				// Each item is filed under its short name and, when different, its full name, so
				// "A.b" appears under both "b" and "A.b"; the Contains checks stop it being listed
				// twice under one key.
				if (!IndexCache.ContainsKey(Name))
					IndexCache[Name] = new List<CodeItem>();

				if (!IndexCache[Name].Contains(Item))
					IndexCache[Name].Add(Item);

				if (Name != FullName)
				{
					if (!IndexCache.ContainsKey(FullName))
						IndexCache[FullName] = new List<CodeItem>();

					if (!IndexCache[FullName].Contains(Item))
						IndexCache[FullName].Add(Item);
				}
			}

			/* Export as xml */
            var Document = new XmlDocument();
			XmlElement Root = (XmlElement)Document.AppendChild(Document.CreateElement("project"));
			Root.SetAttribute("name", Name);

            var Node = Root.AppendChild(Document.CreateElement("index"));
			// Keys are sorted with the default string comparison, and an item filed under two keys
			// produces two nodes.
			foreach (string key in IndexCache.Keys.OrderBy(m => m))
			{
				foreach (CodeItem member in IndexCache[key])
				{
					XmlElement ItemNode = Document.CreateElement(member.GetNodeName());
					ItemNode.SetAttribute("name", member.Name);
					ItemNode.SetAttribute("fullName", member.FullName);
					ItemNode.SetAttribute("namePrefix", member.NamePrefix);
					ItemNode.SetAttribute("visibility", member.Visibility.ToString().ToLower());
					// indexName records which key produced this node, full name or short name.
					ItemNode.SetAttribute("indexName", (key == member.FullName ? member.FullName : member.Name));
					ItemNode.SetAttribute("url", member.Url);

					Node.AppendChild(ItemNode);
				}
			}

			return Document;
		}

		public override CodeItem GetMember(string memberName)
		{
            // Direct members are searched first; only a null result falls through to the global
            // namespace.
            return base.GetMember(memberName) ?? GlobalNamespace.GetMember(memberName);
		}

        /// <summary>Gets reference to a namespace instance contained by this instance (or child instances) by its full name.
        /// </summary>
        public NamespaceItem GetNamespace(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

			// Only exact names in the project's own public group are matched.
			if (MemberGroups[Visibility.Public].ContainsKey(name))
				return MemberGroups[Visibility.Public][name] as NamespaceItem;

            return null;
        }

        /// <summary>
        /// Tries to find the longest available namespace that matches the specified type name.
        /// </summary>
        public NamespaceItem FindNamespace(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                throw new ArgumentNullException("typeName");

			string Key = string.Copy(typeName);
			NamespaceItem Namespace = GetNamespace(Key);

			while (Namespace == null && Key.Contains("."))
			{
				// The greedy group keeps everything before the last dot: "a.b.C" becomes "a.b",
				// then "a"; if none match, the global namespace is returned.
				Key = Regex.Replace(Key, @"(^.*)\..*$", "$1");
				Namespace = GetNamespace(Key);
			}

			return Namespace ?? GlobalNamespace;
        }

		/// <summary>
		/// Converts this item to an XmlElement.
		/// </summary>
		internal override XmlElement ToXml(XmlDocument document, bool processChildren)
		{
			XmlElement ProjectNode = base.ToXml(document, processChildren);
			XmlElement DocumentsNode = document.CreateElement("documents");

			foreach (DocumentItem item in Documents)
				DocumentsNode.AppendChild(item.ToXml(document));
			
			// Documents go before the first child; with no children the reference is null and
			// InsertBefore appends.
			ProjectNode.InsertBefore(DocumentsNode, ProjectNode.ChildNodes[0]);
            return ProjectNode;
		}
		#endregion Methods
	}
}
