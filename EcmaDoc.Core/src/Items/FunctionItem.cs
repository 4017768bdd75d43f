/*
 * Models a function with its declared arguments, documented arguments, optional variable-argument
 * details and return description, and renders it as XML and as a synopsis string. ItemType reports
 * Class whenever prototype or instance members exist, and that answer decides the node name
 * ("class", "function" or "method") and whether the synopsis takes constructor form. Setting
 * ArgString rebuilds Arguments from comma-separated text, and wherever arguments are output,
 * documented arguments take precedence over the parsed ones.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace EcmaDoc.Core.Items
{
	public class FunctionItem : ObjectItem
	{
		#region Fields
		private string arguments;
		#endregion Fields

		#region Constructors
		public FunctionItem(CodeItem parentItem, string name)
			: this(parentItem, name, (Comment)null)
		{
		}


		/// <summary>
		/// The comment is created after the base constructor so that Comment.Create receives a
		/// fully built owner; null or empty text leaves Comment null.
		/// </summary>
		public FunctionItem(CodeItem parentItem, string name, string commentString)
			: this(parentItem, name, (Comment)null)
		{
			this.Comment = Comment.Create(commentString, this);
		}

		public FunctionItem(CodeItem parentItem, string name, Comment comment)
			: base(parentItem, name, comment)
		{
			this.ItemType = ItemType.Function;
			Arguments = new OrderedDictionary<string, Argument>();
			DocumentedArguments = new OrderedDictionary<string, Argument>();
		}

		/// <summary>
		/// ArgString is assigned after the chained constructors, so the empty Arguments created
		/// there is replaced by the parsed list.
		/// </summary>
		public FunctionItem(CodeItem parentItem, string name, string commentString, string arguments)
			: this(parentItem, name, commentString)
		{
			ArgString = arguments;
		}
		#endregion Constructors

		#region Properties
		/// <summary>Gets the instance's arguments.</summary>
		public OrderedDictionary<string, Argument> Arguments { get; private set; }

		/// <summary>Gets the instance's documented arguments.</summary>
		public OrderedDictionary<string, Argument> DocumentedArguments { get; private set; }

		/// <summary>
		/// The stored value is overridden by the member groups: a function given one prototype
		/// member reports Class even though the constructor set Function.
		/// </summary>
		public override ItemType ItemType
		{
			get
			{
				if (MemberGroups[Visibility.Prototype].Count != 0)
					return ItemType.Class;

				if (MemberGroups[Visibility.Instance].Count != 0)
					return ItemType.Class;

				return base.ItemType;
			}

			internal set
			{
				base.ItemType = value;
			}
		}
        
		/// <summary>Holds information about the return values for this instance.</summary>
		public ReturnItem Returns { get; internal set; }

		internal bool IsStatic
		{
			get
			{
				// True only when there is at least one static member and every member is static: 2
				// static of 2 gives true, 2 of 3 gives false, 0 gives false.
				int Count = MemberGroups[Visibility.Static].Count;
				
				if (Count != 0 && Count == MemberCount)
					return true;

				return false;
			}
		}

		/// <summary>The raw actual arguments that were passed to this constructor.</summary>
		internal string ArgString
		{
			get
			{
				return arguments;
			}
			set
			{
				// Each assignment starts a fresh Arguments, so earlier entries are dropped; "a, b"
				// yields keys "a" and "b", and null or empty text leaves the list empty.
				Arguments = new OrderedDictionary<string, Argument>();
				arguments = value;

				if (!string.IsNullOrEmpty(arguments))
				{
					foreach (string item in arguments.Split(','))
					{
						string Argument = item.Trim();
						Arguments.Add(Argument, new Argument(Argument));
					}
				}
			}
		}

		internal bool VariableArguments
		{
			get;
			private set;
		}

		internal string VariableArgumentsType
		{
			get;
			private set;
		}
		internal string VariableArgumentsTypeUrl
		{
			get;
			set;
		}

		internal string VariableArgumentsRange
		{
			get;
			private set;
		}

		internal string VariableArgumentsDescription
		{
			get;
			set;
		}
		#endregion Properties

		#region Methods
		/// <summary>
		/// VariableArgumentsTypeUrl is not set here and must be assigned separately if a link is
		/// wanted.
		/// </summary>
		public void SetVariableArguments(string type, string range, string description)
		{
			VariableArgumentsType = type;
			VariableArgumentsRange = range;
			VariableArgumentsDescription = description;
			VariableArguments = true;
		}

		internal override string GetNodeName()
		{
			if (ItemType == ItemType.Class)
				return "class";

			if (Parent.ItemType == ItemType.Namespace)
				return "function";
			
			return "method";
		}

		internal override XmlElement ToXml(XmlDocument document, bool processChildren)
		{
			XmlElement DocNode = base.ToXml(document, processChildren);

			if (IsStatic)
				DocNode.SetAttribute("static", "true");
			
			// Documented arguments win when any exist; otherwise the ones parsed from ArgString
			// are written.
			var args = (DocumentedArguments.Count != 0 ? DocumentedArguments : Arguments);
			if (args.Count != 0 || VariableArguments)
			{
				// Inserting before the first child places arguments ahead of what the base wrote;
				// with no children the reference is null and InsertBefore appends.
				XmlElement ArgsNode = (XmlElement)DocNode.InsertBefore(document.CreateElement("arguments"), DocNode.ChildNodes[0]);

				if (args.Count != 0)
				{
					// The raw ArgString is written even when the listed arguments come from
					// DocumentedArguments.
					ArgsNode.SetAttribute("value", ArgString);
					foreach (Argument argument in args.Values)
						ArgsNode.AppendChild(argument.ToXml(document));
				}

				if (VariableArguments)
				{
					XmlElement VariableNode = (XmlElement)ArgsNode.AppendChild(document.CreateElement("variable"));
					VariableNode.SetAttribute("type", VariableArgumentsType);
					VariableNode.SetAttribute("range", VariableArgumentsRange);
					if (VariableArgumentsTypeUrl != null)
						VariableNode.SetAttribute("typeUrl", VariableArgumentsTypeUrl);
					VariableNode.SetAttribute("description", VariableArgumentsDescription);
				}
			}

			if (Returns != null)
				DocNode.AppendChild(Returns.ToXml(document));

			return DocNode;
		}

		protected internal override void Unserialize(XmlElement itemNode)
		{
			base.Unserialize(itemNode);

			// Only the raw argument string is restored, which rebuilds Arguments through the
			// setter; documented and variable arguments are not read back here.
			XmlAttribute ArgString = itemNode.SelectSingleNode("arguments/@value") as XmlAttribute;
			if (ArgString != null)
				this.ArgString = ArgString.Value;
		}

		protected internal override string GetSynopsis(bool extended)
		{
			// Only non-static classes get the constructor form; static classes and plain functions
			// use the function form.
			if (ItemType == ItemType.Class && !IsStatic)
				return GetConstructorSynopsis(extended);
			
			return GetFunctionSynopsis(extended, false);
		}
		#endregion Methods

		#region Privates
		private string GetFunctionSynopsis(bool extended, bool baseStringOnly)
		{
			// Without Returns the type is "void"; a link is made only in extended mode when a type
			// URL is known, and the result is then wrapped in ReturnValueFormat.
			string ReturnString = "void";
			if (Returns != null)
			{
				if (Returns.TypeUrl != null && extended)
					ReturnString = Config.MakeLink(Returns.TypeUrl, Returns.Type);
				else
					ReturnString = Returns.Type;
			}

			ReturnString = string.Format(Config.ReturnValueFormat, ReturnString);

			var args = (DocumentedArguments.Count != 0 ? DocumentedArguments : Arguments);
			List<string> ArgList = new List<string>();
			if (args.Count != 0)
			{
				foreach (Argument argument in args.Values)
				{
					if (extended && argument.TypeUrl != null)
						ArgList.Add(string.Format(Config.ArgumentFormat, argument.Name, Config.MakeLink(argument.TypeUrl, argument.Type)));
					else
						ArgList.Add(string.Format(Config.ArgumentFormat, argument.Name, argument.Type));
				}
			}

			// Static functions are shown by full name, others by short name.
			string Name = Visibility != Visibility.Static ? this.Name : FullName;
			
			// The base form leaves out the return value and is what GetConstructorSynopsis embeds.
			if (baseStringOnly)
				return string.Format(Config.FunctionSynopsisBase, Name, ArgList.Join(Config.CommaFormat));

			return string.Format(Config.FunctionSynopsisFull, Name, ArgList.Join(Config.CommaFormat), ReturnString);
		}

		private string GetConstructorSynopsis(bool extended)
		{
			string BaseString = GetFunctionSynopsis(extended, true);
			// In extended mode the constructor name links to this item's own page.
			string Name = (extended ? Config.MakeLink(Url, this.Name) : this.Name);

			return string.Format(Config.ConstructorSynopsis, Name, BaseString);
		}
		#endregion Privates
	}
}
