using EcmaDoc.Core.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

namespace EcmaDoc.Core.Items {
  /// <summary>
  /// Base class for all documentation items, such as functions, classes, namespaces, and
  /// files.
  /// </summary>
  public abstract class CodeItem : IParserItem {
    /// <summary>
    /// The order in which GetMember searches groups: a public member hides a same-named private
    /// one.
    /// </summary>
    private static readonly List<Visibility> membersLookupOrder = new List<Visibility>() {
      Visibility.Public,
      Visibility.Instance,
      Visibility.Prototype,
      Visibility.Static,
      Visibility.Private,
    };

    private string type;

    /// <summary>
    /// Gets the URL that links to this item's documentation.
    /// </summary>
    public abstract string Url { get; }

    protected CodeItem(CodeItem parentItem, string name)
      : this(parentItem, name, (Comment)null) {
    }

    protected CodeItem(CodeItem parentItem, string name, string commentText)
      : this(parentItem, name, (Comment)null) {
      // The comment is built after the chained constructor runs, so it can refer to this fully
      // built item.
      Comment = Comment.Create(commentText, this);
    }

    protected CodeItem(CodeItem parentItem, string name, Comment comment) {
      Visibility = EcmaDoc.Core.Visibility.Default;
      BaseTypes = new List<string>();
      Ancestors = new List<List<object>>();
      Properties = new PropertyCollection();
      ItemType = EcmaDoc.Core.ItemType.Object;
      MemberGroups = new MemberCollection();
      InheritedMembers = new MemberDictionary();
      Parent = parentItem;
      Comment = comment;
      // Runs last so Name, FullName and NamePrefix come from the raw name; earlier steps must not
      // depend on them.
      ParseName(name);
    }

    /// <summary>
    /// Gets a collection of all of the ancestors of this item.
    /// </summary>
    /// <value>A collection containing all of the ancestors of this item, including all
    /// base types' and their base types'.</value>
    public List<List<object>> Ancestors { get; internal set; }

    /// <summary>
    /// Gets a collection of the names of any OO entities that this item inherits from.
    /// </summary>
    public List<string> BaseTypes { get; private set; }

    /// <summary>
    /// Gets the JSDoc comment associated with this item.
    /// </summary>
    public Comment Comment { get; internal set; }

    /// <summary>
    /// Gets the ParserConfig instance used to parse the source code that resulted in this
    /// item being created.
    /// </summary>
    public ParserConfig Config { get { return OwnerProject.Info.Config; } }

    /// <summary>
    /// Gets the name of this instance, expanded to its namespace-qualified name.
    /// </summary>
    public virtual string ExpandedName {
      get {
        List<string> buffer = new List<string>();
        // Walks up and stops at the first namespace or document, which is included; for example
        // a.b under namespace ns gives "ns.a.b".
        for (CodeItem parent = this; parent != null; parent = parent.Parent) {
          buffer.Add(parent.Name);
          if (parent is NamespaceItem || parent is DocumentItem) {
            break;
          }
        }
        buffer.Reverse();
        return buffer.Join(".");
      }
    }

    /// <summary>
    ///  Gets the name of this instance, expanded to include composite identifiers.
    /// </summary>
    /// <value>The name of this instance, expanded to include the name of the
    /// parent item (rather than only the name of the item itself).</value>
    public string FullName { get; private set; }

    /// <summary>
    /// Gets a collection of the members inherited from any modeled base types.
    /// </summary>
    public MemberDictionary InheritedMembers { get; protected set; }

    /// <summary>
    /// Gets a value that indicates whether this instance is a constructor in an OO
    /// model.
    /// </summary>
    public bool IsConstructor { get; internal set; }

    /// <summary>
    /// Gets a value that indicates whether this instance is virtual.
    /// </summary>
    public bool IsVirtual { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is considered a global entity,
    /// meaning that it is not parented under a namespace or other collection but is
    /// instead a top-level function.
    /// </summary>
    public bool IsGlobal { get { return OwnerNamespace == null || OwnerNamespace.Name == "global"; } }

    /// <summary>
    /// Gets a value indicating the kind of item that this instance is.
    /// </summary>
    public virtual ItemType ItemType { get; internal set; }

    /// <summary>
    /// Gets the collection of members that are grouped according to their visibility,
    /// where, e.g., "private" members are visible only from within their parent
    /// code item.
    /// </summary>
    public MemberCollection MemberGroups { get; protected set; }

    /// <summary>
    /// Gets a count of the members contained within this instance.
    /// </summary>
    public int MemberCount { get { return MemberGroups.MemberCount; } }

    /// <summary>
    /// Gets a count of all of the members contained within this instance, including all
    /// children and grandchildren.
    /// </summary>
    public int MemberCountRecursive { get { return MemberGroups.MemberCountRecursive; } }

    /// <summary>
    /// Gets a collection of all members contained within this instance.
    /// </summary>
    public List<CodeItem> Members { get { return MemberGroups.Members; } }

    /// <summary>
    /// Gets a collection of all members recursively contained within this instance.
    /// </summary>
    public List<CodeItem> MembersRecursive { get { return MemberGroups.MembersRecursive; } }

    /// <summary>
    /// Gets the name of this instance.
    /// </summary>
    public virtual string Name { get; internal set; }

    /// <summary>
    /// Gets the name of this item's namespace.
    /// </summary>
    /// <value>The portion of this instance's namespace-qualified name that specifies
    /// the namespace that contains this item.</value>
    public virtual string NamePrefix { get; private set; }

    /// <summary>
    /// Gets the <see cref="DocumentItem"/> that contains this instance.
    /// </summary>
    /// <value>The document item that contains this instance.</value>
    public DocumentItem OwnerDocument {
      get {
        if (this is DocumentItem) {
          return (DocumentItem)this;
        }
        CodeItem owner = this;
        while (owner != null && !(owner is DocumentItem)) {
          owner = owner.Parent;
        }
        return owner as DocumentItem;
      }
    }

    /// <summary>
    /// Gets the project item that contains this instance.
    /// </summary>
    public ProjectItem OwnerProject {
      get {
        if (this is ProjectItem) {
          return (ProjectItem)this;
        }
        CodeItem owner = this;
        while (owner != null && !(owner is ProjectItem)) {
          owner = owner.Parent;
        }
        return owner as ProjectItem;
      }
    }

    /// <summary>
    /// Gets the <see cref="NamespaceItem"/> that contains this instance.
    /// </summary>
    /// <value>The <see cref="NamespaceItem"/> that contains this instance.</value>
    public NamespaceItem OwnerNamespace {
      get {
        if (this is NamespaceItem) {
          return (NamespaceItem)this;
        }
        CodeItem owner = this;
        while (owner != null && !(owner is NamespaceItem)) {
          owner = owner.Parent;
        }
        return owner as NamespaceItem;
      }
    }

    /// <summary>
    /// Gets the code item that this instance overrides.
    /// </summary>
    public CodeItem Overrides { get; internal set; }

    /// <summary>
    /// Gets the code item in which this instance is contained.
    /// </summary>
    public CodeItem Parent { get; internal set; }

    /// <summary>
    /// Gets a collection describing full property chains that are passed in to this 
    /// instance when its were instantiated as a value for a parent's prototype, e.g., in
    /// <c>someObj.mySubObj = { level1: { myProp: "a" } };</c>, this instance will have
    /// a single property <c>{ level1: { myProp: "a" } }</c>.
    /// </summary>
    public PropertyCollection Properties { get; private set; }

    /// <summary>
    /// Gets a collection of public members, or (if none) a collection of static members,
    /// if available.
    /// </summary>
    public virtual Dictionary<string, CodeItem> PublicMembers {
      get {
        if (MemberGroups.ContainsKey(EcmaDoc.Core.Visibility.Public)) {
          return MemberGroups[EcmaDoc.Core.Visibility.Public];
        }
        // Falls back to the static group when there is no public group; this relies on
        // MemberCollection giving a dictionary for that key.
        return MemberGroups[EcmaDoc.Core.Visibility.Static];
      }
    }

    /// <summary>
    /// Gets the name of this instance as it appeared in code.
    /// </summary>
    public string RawName { get; private set; }

    /// <summary>
    /// Gets the name that is used to describe how to reference the item in a fully
    /// qualified manner.
    /// </summary>
    public virtual string StaticName {
      get {
        CodeItem parent = Parent;
        if (parent != null && !(this is NamespaceItem) && !(this is ProjectItem)) {
          // Members directly under the "global" namespace get no parent prefix.
          if (!(parent is NamespaceItem) || parent.Name != "global") {
            return Parent.Name + "." + XmlItemName;
          }
        }
        return XmlItemName;
      }
    }

    /// <summary>
    /// Gets the OO entity type that this item represents.
    /// </summary>
    public string Type {
      get { return type; }
      internal set {
        // Setting a type other than the item's own name also records it as a base type; the
        // comparison happens before the field changes.
        if (Name != value) {
          AddBaseType(value);
        }
        type = value;
      }
    }

    /// <summary>
    /// Gets the URL of the OO entity type that this item represents, if its type can
    /// be linked to other documentation.
    /// </summary>
    public string TypeUrl { get; internal set; }

    /// <summary>
    /// Gets the visibility of the item, indicating how the item should be treated by the
    /// parser (and thereby whether it should appear in output documentation).
    /// </summary>
    /// <seealso cref="EcmaDoc.Core.Visibility"/>
    public Visibility Visibility { get; internal set; }

    /// <summary>
    /// Gets the name that is used as an item's XML element's name attribute.
    /// </summary>
    public virtual string XmlItemName { get { return Name; } }

    /// <summary>
    /// Adds the given item to this instance's collection of properties.
    /// </summary>
    /// <param name="property">An item that describes the property to add.</param>
    /// <seealso cref="PropertyCollection" />
    /// <seealso cref="ItemProperty" />
    public virtual void AddProperty(ItemProperty property) {
      if (!Properties.ContainsKey(property.Name)) {
        Properties.Add(property.Name, new List<ItemProperty>());
      }
      if (!Properties.Contains(property.Name, property)) {
        Properties[property.Name].Add(property);
      }
    }

    /// <summary>
    /// Adds the specified type to this instance's list of base types.
    /// </summary>
    /// <param name="typeName">The name of the base type to add to this instance's
    /// collection of base types.</param>
    /// <remarks>If OwnerProject.Info.UseMultipleInheritance is <c>false</c>, then any existing
    /// base type is removed and the new one is added (if different); otherwise, the
    /// new type is added to the list of existing types, if the collection doesn't
    /// already contain the specific type.</remarks>
    public virtual void AddBaseType(string typeName) {
      // Single inheritance replaces the list. Multiple inheritance appends, first dropping the
      // "Object" placeholder; for example ["Object"] plus "A" gives ["A"].
      if (OwnerProject.Info.UseMultipleInheritance && !BaseTypes.Contains(typeName)) {
        if (BaseTypes.Contains("Object")) {
          BaseTypes.Remove("Object");
        }
        BaseTypes.Add(typeName);
      } else if (!BaseTypes.Contains(typeName)) {
        BaseTypes.Clear();
        BaseTypes.Add(typeName);
      }
    }

    /// <summary>
    /// Adds a member with the specified name and value.
    /// </summary>
    /// <param name="memberName">The name of the member to add.</param>
    /// <param name="member">The value of the member to add.</param>
    public virtual CodeItem AddMember(string memberName, CodeItem member) {
      return AddMember(memberName, EcmaDoc.Core.Visibility.Public, member);
    }

    /// <summary>
    /// Adds a member with the specified name, visibility, and value.
    /// </summary>
    /// <param name="memberName">The name of the member to add.</param>
    /// <param name="visibility">The visibility of the member to add.</param>
    /// <param name="member">The value of the member to add.</param>
    public virtual CodeItem AddMember(string memberName, Visibility visibility, CodeItem member) {
      if (MemberGroups[visibility].ContainsKey(memberName)) {
        CodeItem current = MemberGroups[visibility][memberName];
        // A same-named member is merged into a new instance, which the merge stores back under its
        // own Name. That name can differ from memberName, in which case the lookup below reads the
        // old entry.
        MergeCodeItems(current, member, visibility);
      } else {
        MemberGroups[visibility].Add(memberName, member);
      }
      CodeItem addedMember = MemberGroups[visibility][memberName];
      // Re-parents whichever item is now stored, so items moved from another owner point here.
      addedMember.Parent = this;
      return addedMember;
    }

    /// <summary>
    /// Gets a child of this instance by name.
    /// </summary>
    /// <param name="memberName">The name of the child item to find.</param>
    public virtual CodeItem GetMember(string memberName) {
      return membersLookupOrder
        .Where(vis => MemberGroups[vis].ContainsKey(memberName))
        .Select(vis => MemberGroups[vis][memberName])
        .FirstOrDefault();
    }

    /// <summary>
    /// Gets a child of this instance by name and visibility.
    /// </summary>
    /// <param name="memberName">The name of the child item to find.</param>
    /// <param name="visibility">The visibility of the child item.</param>
    public virtual CodeItem GetMember(string memberName, Visibility visibility) {
      if (HasMember(memberName, visibility)) {
        return MemberGroups[visibility][memberName];
      }
      return null;
    }

    /// <summary>
    /// Returns true if the specified member is contained by this item.
    /// </summary>
    /// <param name="memberName">The name of the child item to find.</param>
    public virtual bool HasMember(string memberName) {
      return GetMember(memberName) != null;
    }

    /// <summary>
    /// Returns true if the specified member is contained by this item.
    /// </summary>
    /// <param name="memberName">The name of the child item to find.</param>
    /// <param name="visibility">The visibility of the child item.</param>
    public virtual bool HasMember(string memberName, Visibility visibility) {
      return MemberGroups.ContainsKey(visibility) && MemberGroups[visibility].ContainsKey(memberName);
    }

    public virtual CodeItem RemoveMember(string memberName) {
      CodeItem existing = null;
      foreach (Visibility visibility in MemberGroups.Keys) {
        if (MemberGroups[visibility].ContainsKey(memberName)) {
          // Removes the name from every group and returns the last match; the loop changes only
          // inner dictionaries, never the Keys being iterated.
          existing = RemoveMember(memberName, visibility);
        }
      }
      return existing;
    }

    public virtual CodeItem RemoveMember(string memberName, Visibility visibility) {
      CodeItem existing = null;
      if (MemberGroups[visibility].ContainsKey(memberName)) {
        existing = MemberGroups[visibility][memberName];
        MemberGroups[visibility].Remove(memberName);
      }
      return existing;
    }

    public override string ToString() {
      return string.Format("{0}.{1}", ItemType, FullName);
    }

    /// <summary>
    /// Serializes the instance to XML, optionally processing child items.
    /// </summary>
    /// <param name="document">The XmlDocument object to use to create child
    /// XML objects.</param>
    /// <returns>An XML element that represents this instance.</returns>
    public XmlElement ToXml(XmlDocument document) {
      return ToXml(document, true);
    }

    internal static string GetValidFileName(string name) {
      if (string.IsNullOrEmpty(name)) {
        throw new ArgumentNullException("name");
      }

      foreach (char invalidChar in System.IO.Path.GetInvalidFileNameChars()) {
        // Invalid characters are swapped for '_' rather than removed, so distinct names can map to
        // the same file name.
        name = name.Replace(invalidChar, '_');
      }
      foreach (char invalidChar in System.IO.Path.GetInvalidPathChars()) {
        name = name.Replace(invalidChar, '_');
      }
      return name;
    }

    internal static string GetFileNameSuffix(Visibility visibility) {
      switch (visibility) {
        case Visibility.Instance:
          return "_in";
        case Visibility.Private:
          return "_pr";
        case Visibility.Prototype:
          return "_pt";
        case Visibility.Public:
          return "_pu";
        case Visibility.Static:
          return "_st";
        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// Returns the name of the node that should be used when serializing this instance.
    /// </summary>
    /// <returns>The name to be used to serialize this instance.</returns>
    internal virtual string GetNodeName() {
      return ItemType.ToString().ToLower();
    }

    /// <summary>
    /// Merges the specified code items. If item1 is virtual, the result will be item2.
    /// If item2 is virtual, the result will be item1. Which item the result is based
    /// on is mostly inconsequential, since both items are mostly copied to the target
    /// item, which is a different instance anyway.
    /// </summary>
    /// <param name="item1">The first item to merge.</param>
    /// <param name="item2">The second item to merge.</param>
    internal CodeItem MergeCodeItems(CodeItem item1, CodeItem item2) {
      if (item1 == null) {
        throw new ArgumentNullException("item1");
      }
      if (item2 == null) {
        throw new ArgumentNullException("item2");
      }

      // A virtual item1 yields to item2; otherwise item1 is the target. Both being virtual makes
      // item2 the target.
      CodeItem target = item1.IsVirtual ? item2 : item1;
      CodeItem source = target == item1 ? item2 : item1;
      // Every CodeItem subtype must have a (CodeItem, string, Comment) constructor or ci is null
      // and Invoke throws.
      ConstructorInfo ci = target.GetType().GetConstructor(new[] { typeof(CodeItem), typeof(string), typeof(Comment) });
      CodeItem result = (CodeItem)ci.Invoke(new object[] { target.Parent, target.RawName, target.Comment });
      // Target members go in first, so a same-named source member merges into them through
      // AddMember.
      CopyMembers(target, result);
      CopyMembers(source, result);
      result.Type = target.Type ?? source.Type;
      result.Comment = target.Comment ?? source.Comment;
      result.ItemType = target.ItemType;
      result.IsConstructor = target.IsConstructor || source.IsConstructor;
      foreach (string name in target.BaseTypes) {
        result.AddBaseType(name);
      }
      foreach (string key in target.Properties.Keys) {
        foreach (ItemProperty p in target.Properties[key]) {
          result.AddProperty(p);
        }
      }
      foreach (string key in source.Properties.Keys) {
        foreach (ItemProperty p in source.Properties[key]) {
          result.AddProperty(p);
        }
      }
      FunctionItem resultFunc = result as FunctionItem;
      if (resultFunc != null) {
        FunctionItem funcResolved = source as FunctionItem;
        FunctionItem funcVirtual = target as FunctionItem;
        // The source's return value overwrites the target's whenever source is a function, even
        // when it is null.
        resultFunc.Returns = funcVirtual.Returns;
        if (funcResolved != null) {
          resultFunc.Returns = funcResolved.Returns;
        }
        if (!string.IsNullOrEmpty(funcVirtual.ArgString)) {
          resultFunc.ArgString = funcVirtual.ArgString;
        }
        if (funcResolved != null && !string.IsNullOrEmpty(funcResolved.ArgString)) {
          resultFunc.ArgString = funcResolved.ArgString;
        }
        var args = funcVirtual.DocumentedArguments;
        // The source's documented arguments replace the target's only when the source has any; the
        // two sets are never combined.
        if (funcResolved != null && funcResolved.DocumentedArguments.Count > 0) {
          args = funcResolved.DocumentedArguments;
        }
        foreach (string key in args.Keys) {
          resultFunc.DocumentedArguments.Add(key, args[key]);
        }
      }
      // This runs after the block above and gives the target's ArgString precedence, overriding
      // the source value set there.
      if (result is FunctionItem && target is FunctionItem && !string.IsNullOrEmpty(((FunctionItem)target).ArgString)) {
        ((FunctionItem)result).ArgString = ((FunctionItem)target).ArgString;
      } else if (result is FunctionItem && source is FunctionItem && !string.IsNullOrEmpty(((FunctionItem)source).ArgString)) {
        ((FunctionItem)result).ArgString = ((FunctionItem)source).ArgString;
      }
      return result;
    }

    internal CodeItem MergeCodeItems(CodeItem item1, CodeItem item2, Visibility visibility) {
      if (item1 == null) {
        throw new ArgumentNullException("item1");
      }
      if (item2 == null) {
        throw new ArgumentNullException("item2");
      }

      CodeItem merged = MergeCodeItems(item1, item2);
      // The merged item is stored under its own Name, replacing any entry with that name.
      if (MemberGroups[visibility].ContainsKey(merged.Name)) {
        MemberGroups[visibility][merged.Name] = merged;
      } else {
        MemberGroups[visibility].Add(merged.Name, merged);
      }
      return merged;
    }

    internal virtual void MoveMembers(Visibility fromGroup, Visibility toGroup) {
      if (fromGroup == toGroup) {
        throw new ArgumentException("fromGroup and toGroup arguments cannot be the same");
      }
      // AddMember writes only to toGroup, so iterating the fromGroup keys stays valid; the source
      // group is emptied afterwards.
      foreach (string name in MemberGroups[fromGroup].Keys) {
        AddMember(name, toGroup, MemberGroups[fromGroup][name]);
      }
      MemberGroups[fromGroup].Clear();
    }

    internal virtual CodeItem ShallowCopy() {
      return (CodeItem)MemberwiseClone();
    }

    internal virtual XmlElement ToXml(XmlDocument document, bool processChildren) {
      string nodeName = GetNodeName();
      XmlElement node = document.CreateElement(nodeName);
      node.SetAttribute("name", XmlItemName);
      node.SetAttribute("url", Url);
      node.SetAttribute("visibility", Visibility.ToString().ToLower());
      node.SetAttribute("rawName", RawName);
      node.SetAttribute("fullName", FullName);
      node.SetAttribute("staticName", StaticName);
      string synopsis = GetSynopsis(false);
      if (!string.IsNullOrEmpty(synopsis)) {
        node.SetAttribute("synopsis", synopsis);
        node.SetAttribute("synopsisExtended", GetSynopsis(true));
      }
      if (!string.IsNullOrEmpty(Type)) {
        node.SetAttribute("type", Type);
      }
      if (!string.IsNullOrEmpty(TypeUrl)) {
        node.SetAttribute("typeUrl", TypeUrl);
      }
      if (IsVirtual) {
        node.SetAttribute("virtual", "true");
      }
      if (Overrides != null) {
        node.SetAttribute("overridesType", Overrides.Name);
        node.SetAttribute("overridesUrl", Overrides.Url);
      }
      SaveAncestors(node);
      foreach (string key in Properties.Keys) {
        foreach (ItemProperty p in Properties[key]) {
          node.AppendChild(p.ToXml(document));
        }
      }

      CodeItem item = this;
      Comment comment = item.Comment;
      // An item with no comment inherits one from the nearest overridden item that has one.
      while (comment == null && item.Overrides != null) {
        item = item.Overrides;
        comment = item.Comment;
      }
      if (comment != null) {
        XmlElement commentNode = comment.ToXml(document);
        if (commentNode != null) {
          node.AppendChild(commentNode);
        }
      }
      // Members are written through SaveMembers, whose member.ToXml call always includes children,
      // so the whole subtree is written.
      if (processChildren && MemberCount > 0) {
        node.AppendChild(SaveMembers(document));
      }

      return node;
    }

    internal void UpdateMemberVisibilities() {
      foreach (Visibility key in MemberGroups.Keys) {
        Visibility subVisibility = key;
        // Static members of a non-virtual object are reported as instance members.
        if (this.ItemType == EcmaDoc.Core.ItemType.Object && key == EcmaDoc.Core.Visibility.Static && !IsVirtual) {
          subVisibility = EcmaDoc.Core.Visibility.Instance;
        }
        foreach (CodeItem subItem in MemberGroups[key].Values) {
          subItem.Visibility = subVisibility;
        }
      }
    }

    /// <summary>
    /// Gets a synopsis of this item, or null if none is available.
    /// </summary>
    protected internal virtual string GetSynopsis(bool extended) {
      return null;
    }

    protected internal virtual void SaveAncestors(XmlElement self) {
      if (this.ItemType != EcmaDoc.Core.ItemType.Class) {
        return;
      }

      if (BaseTypes.Count > 0) {
        // The ancestor list is copied before Reverse so the stored order stays unchanged.
        List<List<object>> ancestors = Ancestors.Duplicate<List<object>>();
        ancestors.Reverse();
        XmlNode baseClasses = self.AppendChild(self.OwnerDocument.CreateElement("extends"));
        foreach (List<object> ancestorLevel in ancestors) {
          XmlNode levelNode = baseClasses.AppendChild(self.OwnerDocument.CreateElement("level"));
          foreach (object ancestor in ancestorLevel) {
            string name = ancestor.ToString();
            string fullName = name;
            string url = null;
            if (ancestor is CodeItem) {
              CodeItem item = (CodeItem)ancestor;
              name = item.Name;
              fullName = item.FullName;
              url = item.Url;
            }
            XmlElement typeNode = (XmlElement)levelNode.AppendChild(self.OwnerDocument.CreateElement("type"));
            typeNode.SetAttribute("name", name);
            typeNode.SetAttribute("fullName", fullName);
            // Compares the short name against BaseTypes, while Unserialize reads base types back
            // from fullName, so the two forms may differ.
            if (BaseTypes.Contains(name)) {
              typeNode.SetAttribute("baseType", "true");
            }
            if (url != null) {
              typeNode.SetAttribute("url", url);
            }
          }
        }
      }
    }

    protected internal virtual XmlElement SaveMembers(XmlDocument document) {
      XmlElement members = document.CreateElement("members");
      List<CodeItem> allMembers = new List<CodeItem>();
      allMembers.AddRange(Members);
      allMembers.AddRange(InheritedMembers.Values);
      var nodeDict = new Dictionary<string, XmlNode>();
      foreach (EcmaDoc.Core.ItemType groupType in Constants.ExportOrder) {
        var memberGroup = allMembers.Where(m => m.ItemType == groupType);
        // Element groups are created on first use, so types with no members produce no empty
        // wrapper.
        if (memberGroup.Count() > 0) {
          foreach (CodeItem member in memberGroup) {
            string nodeName = member.GetNodeName();
            if (!Constants.NamePluralizationDictionary.ContainsKey(nodeName)) {
              throw new Exception(string.Format("Unexpected item name encountered: '{0}'", nodeName));
            }
            string elementName = Constants.NamePluralizationDictionary[nodeName];
            if (!nodeDict.ContainsKey(elementName)) {
              XmlNode elementNode = members.AppendChild(document.CreateElement(elementName));
              nodeDict.Add(elementName, elementNode);
            }
            XmlElement memberNode = member.ToXml(document);
            // Inherited members keep their original parent, whose name and URL are written as the
            // source of the inheritance.
            if (InheritedMembers.Values.Contains(member)) {
              memberNode.SetAttribute("inheritedFrom", member.Parent.Name);
              memberNode.SetAttribute("inheritedTypeUrl", member.Parent.Url);
              memberNode.SetAttribute("inheritedMemberUrl", member.Url);
            }
            nodeDict[elementName].AppendChild(memberNode);
          }
        }
      }
      return members;
    }

    protected internal virtual void Unserialize(XmlElement itemNode) {
      ParseName(itemNode.GetAttribute("rawName"));
      Type = itemNode.GetAttribute("type");
      TypeUrl = itemNode.GetAttribute("typeUrl");
      IsVirtual = itemNode.GetAttribute("virtual") == "true";
      XmlElement docNode = itemNode.SelectSingleNode("documentation") as XmlElement;
      Comment = Comment.Create(docNode, this);
      Properties = new PropertyCollection();
      foreach (XmlElement propNode in itemNode.SelectNodes("property")) {
        ItemProperty property = ItemProperty.Create(propNode);
        if (!Properties.ContainsKey(property.Name)) {
          Properties.Add(property.Name, new List<ItemProperty>());
        }
        Properties[property.Name].Add(property);
      }

      Visibility visibility = EcmaDoc.Core.Visibility.Default;
      foreach (XmlElement memberNode in itemNode.SelectNodes("members/*/*")) {
        string visString = memberNode.GetAttribute("visibility");
        // TryParse also updates the variable it is called on, so each member's visibility is read
        // fresh.
        if (!visibility.TryParse(visString, out visibility)) {
          throw new Exception("Unsupported visibility type: " + visString);
        }
        if (!MemberGroups.ContainsKey(visibility)) {
          MemberGroups[visibility] = new MemberDictionary();
        }
        // Create needs OwnerProject, so the parent chain up to a ProjectItem must be set before
        // members are read back.
        CodeItem member = Create(OwnerProject.Info, this, memberNode);
        AddMember(member.Name, visibility, member);
      }
      // Base types are rebuilt from the "extends" entries flagged as baseType, replacing any added
      // earlier by the Type setter.
      BaseTypes = new List<string>();
      foreach (XmlElement typeNode in itemNode.SelectNodes("extends/level/type")) {
        if (typeNode.GetAttribute("baseType") == "true") {
          BaseTypes.Add(typeNode.GetAttribute("fullName"));
        }
      }
    }

    /// <summary>
    /// Break the given name into its parts.
    /// </summary>
    /// <param name="rawName">A single or composite name.</param>
    protected internal void ParseName(string rawName) {
      RawName = rawName;
      // Name is the part after the last dot; for example "a.prototype.b" gives "b".
      Name = Regex.Replace(rawName, "^.*\\.", string.Empty);
      // Removes each ".prototype" not directly preceded by another; for example "a.prototype.b"
      // gives FullName "a.b" and NamePrefix "a".
      FullName = Regex.Replace(rawName, "(?<!\\.prototype)\\.prototype", string.Empty);
      // If FullName does not end with ".Name", NamePrefix equals FullName.
      NamePrefix = Regex.Replace(FullName, string.Format("\\.{0}$", Regex.Escape(Name)), string.Empty);
    }

    /// <summary>
    /// Returns a new instance of a CodeItem-derived class based on configuration
    /// information.
    /// </summary>
    /// <param name="projectInfo">Configuration information.</param>
    /// <param name="parent">The parent of the item to create.</param>
    /// <param name="itemNode">Configuration information.</param>
    /// <returns>A new instance of a CodeItem class.</returns>
    protected static CodeItem Create(ProjectInfo projectInfo, CodeItem parent, XmlElement itemNode) {
      if (projectInfo == null) {
        throw new ArgumentNullException("projectInfo");
      }
      if (itemNode == null) {
        throw new ArgumentNullException("itemNode");
      }

      CodeItem item;
      string nodeName = itemNode.Name;
      string name = itemNode.GetAttribute("name");
      switch (nodeName) {
        case "project":
          // Projects take only the project info; the parent and name attributes are ignored.
          item = new ProjectItem(projectInfo);
          break;
        case "namespace":
          item = new NamespaceItem(parent, name);
          break;
        case "class":
        case "function":
        case "method":
          item = new FunctionItem(parent, name);
          break;
        default:
          // Every element name not listed, including "object", becomes an ObjectItem.
          item = new ObjectItem(parent, name);
          break;
      }
      item.Unserialize(itemNode);
      return item;
    }

    private static void CopyMembers(CodeItem from, CodeItem to) {
      foreach (Visibility key in from.MemberGroups.Keys) {
        CopyMembers(from, to, key, key);
      }
    }

    private static void CopyMembers(CodeItem from, CodeItem to, Visibility visFrom, Visibility visTo) {
      // Makes sure the target group exists before AddMember indexes it.
      if (!to.MemberGroups.ContainsKey(visTo)) {
        to.MemberGroups.Add(visTo, new MemberDictionary());
      }
      foreach (string key in from.MemberGroups[visFrom].Keys) {
        to.AddMember(key, visTo, from.MemberGroups[visFrom][key]);
      }
    }
  }
}
