namespace EcmaDoc.Core.Items
{
	/// <summary>
	/// Any non-function member; Type defaults to "Object" until set elsewhere.
	/// </summary>
	public class ObjectItem : CodeItem
	{
		#region Constructors
		public ObjectItem(CodeItem parentItem, string name)
			: this(parentItem, name, (Comment)null)
		{
		}

		public ObjectItem(CodeItem parentItem, string name, string commentString)
			: this(parentItem, name, (Comment)null)
		{
			this.Comment = Comment.Create(commentString, this);
		}

		public ObjectItem(CodeItem parentItem, string name, Comment comment)
			: base(parentItem, name, comment)
		{
			Type = "Object";
		}
		#endregion Constructors

		#region Properties
		public override string Url
		{
			get
			{
				NamespaceItem Namespace = OwnerNamespace;
				string FileExtension = OwnerProject.Info.FileExtension;
				string NameSuffix = GetFileNameSuffix(Visibility);

				bool SinglePage = OwnerProject.Info.SinglePageMemberDetail;

				string FileName = (Namespace != null ? Namespace.FullName : string.Empty);
				CodeItem CurrentItem = this;
				var Parts = new System.Collections.Generic.List<string>();
				
				/* Iterate over parent items until we hit a namespace */
				while (CurrentItem != null && !(CurrentItem is NamespaceItem))
				{
					Parts.Add(CurrentItem.Name);
					CurrentItem = CurrentItem.Parent;
				}

				/* Reverse it so it goes from lowest to highest order */
				Parts.Reverse();
				// Head is the outermost object under the namespace; the rest are nested members.
				string Head = Parts[0];
				Parts.RemoveAt(0);

				/* If we have to generate a single page for this object and its members, then make sure we output them */
				if (SinglePage)
				{
					// Single-page mode: for members b and c of object a in namespace ns this gives
					// "ns.a.ext#b.c".
					FileName += "." + Head + FileExtension;
					
					/* If we still have parts left add them as hashes (to be processed later in the handler) */
					if (Parts.Count != 0)
						FileName += "#" + Parts.Join(".");
				}
				/* Otherwise generate a new page for each member. [Namespace].[Object][-suffix][.Member].ext */
				else
				{
					// Per-member mode: the same item gives "ns.a.b.c" plus suffix and extension.
					FileName += "." + Head;
					if (Parts.Count != 0)
						FileName += "." + Parts.Join(".");

					FileName += NameSuffix + FileExtension;
				}
				
				return GetValidFileName(FileName);
			}
		}
		#endregion Properties

		#region Methods
		internal override string GetNodeName()
		{
			if (ItemType != ItemType.Object)
				return base.GetNodeName();

			// Order matters: enumeration values are checked before namespace-level objects.
			if (Parent.ItemType == ItemType.Enumeration)
				return "value";

			if (Parent.ItemType == ItemType.Namespace)
			{
				// A namespace-level object without members is reported as a variable.
				if (MemberCount == 0)
					return "variable";

				return "object";
			}

			return "property";
		}

		protected internal override string GetSynopsis(bool extended)
		{
            if (Parent.ItemType == ItemType.Enumeration)
                return null;

			if (ItemType == ItemType.Event)
				return null;

			var ParentIsNamespace = Parent.ItemType == ItemType.Namespace;
			if (ParentIsNamespace || Visibility == Visibility.Private)
			{
				string Format = (IsGlobal ? Config.VariableSynopsisGlobal : Config.VariableSynopsis);
				// Globals show their short name, others the full name.
				string Name = (IsGlobal ? this.Name : FullName);
				
				if (!extended)
					return string.Format(Format, Name, Type);
				
				return string.Format(Format, Name, Config.MakeLink(TypeUrl, Type));
			}
			else
			{
				if (!extended)
					return string.Format(Config.PropertySynopsis, Parent.Name, Name, Type);

				return string.Format(Config.PropertySynopsis, Parent.Name, Name, Config.MakeLink(TypeUrl, Type));
			}
		}
		#endregion Methods
	}
}
