/*
 * Loads the parser configuration: output format strings, named tokens and expressions, the order
 * in which expressions are tried in each parse mode, and external type links. One global instance
 * is read lazily from Resources\Parser.xml, validated against the schema, and then filled by
 * ParseXml. Create clones that instance and applies a local configuration element on top, so
 * entries with the same name replace inherited ones and absent ones are kept. Handler tables are
 * built on first use by reflecting over Handlers for methods tagged with the match and token
 * attributes. ToXml writes tokens, modes, expressions and formats back out in the element layout
 * ParseXml reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace EcmaDoc.Core.Configuration
{
	public class ParserConfig
	{
		/// <summary>
		/// NamespaceManager binds this namespace to the prefix "c" used in every XPath query here.
		/// </summary>
		public const string EcmaDocNamespace = "http://www.peltetor.com/tools/ecmadoc";
		public const string DefaultFileExtension = "html";
		public const string GlobalNamespace = "global";
		public const string DefaultBaseType = "Object";
		public const string DefaultVoidType = "void";
		/// <summary>
		/// FunctionHandler gives this name to a function that has neither a left nor a right name.
		/// </summary>
		public const string AnonymousName = "anonymous";

		/// <summary>
		/// Both paths are relative and are expanded by Utilities.ExpandPath before loading.
		/// </summary>
		private const string Path = @"Resources\Parser.xml";
		private const string SchemaPath = @"Resources\Schemas\Parser.xsd";
		/// <summary>
		/// Loaded once by Global and then shared. Create copies from it and never writes to it.
		/// </summary>
		private static ParserConfig global;
		private static XmlNamespaceManager nsman;
		/// <summary>
		/// Both tables start null and are built on first access, keyed by attribute name.
		/// </summary>
		private Dictionary<string, TokenHandler> tokenHandlers;
		private Dictionary<string, MatchHandler> matchHandlers;

		/// <summary>
		/// Starts with empty tables for ParseXml to fill. Format strings stay null until a c:format
		/// element sets them.
		/// </summary>
		private ParserConfig()
		{
			this.Tokens = new Dictionary<string, TokenInfo>();
			this.Expressions = new Dictionary<string, ExpressionInfo>();
			this.ParseOrder = new Dictionary<ParseMode, string[]>();
		}

		private ParserConfig(string path)
			: this()
		{
			if (string.IsNullOrEmpty(path))
				throw new ArgumentNullException("path");
			string expandedPath = Utilities.ExpandPath(path);
			string schemaPath = Utilities.ExpandPath(SchemaPath);

			XmlDocument doc = new XmlDocument();
			doc.Load(expandedPath);

			// The schema is added after Load, so validation runs as a separate pass. Through
			// validationHandler, any validation event carrying an exception is thrown, so ParseXml
			// is reached only with a valid document.
			doc.Schemas.Add(ParserConfig.EcmaDocNamespace, schemaPath);
			doc.Validate(validationHandler);

			ParseXml(doc.DocumentElement, this);
		}

		public static XmlNamespaceManager NamespaceManager
		{
			get
			{
				// Created lazily without a lock; concurrent first calls may build two managers,
				// each of which maps "c" to the same namespace before it is published.
				if (nsman == null)
				{
					var manager = new XmlNamespaceManager(new NameTable());
					manager.AddNamespace("c", ParserConfig.EcmaDocNamespace);
					nsman = manager;
				}
				return nsman;
			}
		}

		/// <summary>
		/// If loading throws, global stays null and the next access tries again.
		/// </summary>
		internal static ParserConfig Global
		{
			get
			{
				// The null check is repeated inside the lock, so the file is loaded once.
				if (global == null)
				{
					lock (lockObj)
					{
						if (global == null)
							global = new ParserConfig(Path);
					}
				}
				return global;
			}
		}

		/// <summary>
		/// Format strings used to build output text; each keeps its inherited or null value unless
		/// a c:format child sets it.
		/// </summary>
		internal string ConstructorSynopsis { get; private set; }
		internal string FunctionSynopsisFull { get; private set; }
		internal string FunctionSynopsisBase { get; private set; }
		internal string ReturnValueFormat { get; private set; }
		internal string ArgumentFormat { get; private set; }
		internal string VariableSynopsis { get; private set; }
		internal string VariableSynopsisGlobal { get; private set; }
		internal string PropertySynopsis { get; private set; }
		internal string CommaFormat { get; private set; }
		internal string LinkFormat { get; private set; }
		/// <summary>
		/// Always non-null after ParseXml has run once; a local config replaces it only when it has
		/// a c:types element.
		/// </summary>
		internal ExternalTypeConfiguration ExternalTypes { get; private set; }

		internal Dictionary<string, TokenHandler> TokenHandlers
		{
			get
			{
				if (this.tokenHandlers == null)
				{
					lock (lockObj)
					{
						if (this.tokenHandlers != null)
							return this.tokenHandlers;
						// The table is built in a local variable and stored only when complete.
						// Tagged methods are taken from the public and nonpublic static members of
						// Handlers.
						var handlers = new Dictionary<string, TokenHandler>();
						var handlerMethods = typeof (Handlers).GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
						foreach (var method in handlerMethods)
						{
							var attrs = method.GetCustomAttributes(typeof (TokenHandlerAttribute), true);
							if (attrs.Length > 0)
							{
								string name = ((TokenHandlerAttribute)attrs[0]).Name;
								// CreateDelegate throws if a tagged method's signature does not
								// match TokenHandler.
								var handler = (TokenHandler)Delegate.CreateDelegate(typeof (TokenHandler), method);
								// If two methods share an attribute name, the first in GetMethods
								// order is kept, and that order is not defined.
								if (!handlers.ContainsKey(name))
									handlers.Add(name, handler);
							}
						}
						// Published only when filled, so a reader never sees a partial table.
						this.tokenHandlers = handlers;
					}
				}
				return this.tokenHandlers;
			}
		}

		internal Dictionary<string, MatchHandler> MatchHandlers
		{
			get
			{
				if (this.matchHandlers == null)
				{
					lock (lockObj)
					{
						if (this.matchHandlers != null)
							return this.matchHandlers;
						// Same scheme as TokenHandlers, using MatchHandlerAttribute and the
						// MatchHandler delegate type.
						var handlers = new Dictionary<string, MatchHandler>();
						var handlerMethods = typeof (Handlers).GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
						foreach (var method in handlerMethods)
						{
							var attrs = method.GetCustomAttributes(typeof (MatchHandlerAttribute), true);
							if (attrs.Length > 0)
							{
								string name = ((MatchHandlerAttribute)attrs[0]).Name;
								var handler = (MatchHandler)Delegate.CreateDelegate(typeof (MatchHandler), method);
								if (!handlers.ContainsKey(name))
									handlers.Add(name, handler);
							}
						}
						this.matchHandlers = handlers;
					}
				}
				return this.matchHandlers;
			}
		}

		/// <summary>
		/// Tokens and Expressions are keyed by each element's name attribute.
		/// </summary>
		internal Dictionary<string, TokenInfo> Tokens { get; private set; }
		internal Dictionary<string, ExpressionInfo> Expressions { get; private set; }
		/// <summary>
		/// Maps each mode to its expression names in try order, e.g. an order of "a, b,,c" becomes
		/// ["a", "b", "c"].
		/// </summary>
		internal Dictionary<ParseMode, string[]> ParseOrder { get; private set; }

		internal static ParserConfig Create(XmlNode localParserConfig)
		{
			// MemberwiseClone is shallow, so the Tokens, Expressions and ParseOrder dictionaries
			// are copied: local overrides written by ParseXml stay out of the global config.
			ParserConfig newconfig = (ParserConfig)ParserConfig.Global.MemberwiseClone();
			newconfig.Tokens = new Dictionary<string, TokenInfo>(newconfig.Tokens);
			newconfig.Expressions = new Dictionary<string, ExpressionInfo>(newconfig.Expressions);
			newconfig.ParseOrder = new Dictionary<ParseMode, string[]>(newconfig.ParseOrder);
			// The clone shares the format strings and ExternalTypes with Global until ParseXml
			// overwrites them. It also shares the handler tables if Global had built them by then;
			// otherwise it builds its own on first use.
			if (localParserConfig != null)
			{
				ParserConfig.ParseXml(localParserConfig, newconfig);
			}
			return newconfig;
		}

		internal string MakeLink(string href, string text)
		{
			// LinkFormat is a composite format with the href as {0} and the text as {1}; e.g. a
			// format of "{1} ({0})" with ("x.html", "X") gives "X (x.html)".
			return string.Format(this.LinkFormat, href, text);
		}

		internal XmlDocument ToXml()
		{
			XmlDocument doc = new XmlDocument();
			XmlNode root = doc.AppendChild(doc.CreateElement("parser", ParserConfig.EcmaDocNamespace));
			// Empty sections are left out, which ParseXml accepts because it treats each absent
			// section as "keep what is there".
			if (this.Tokens.Count > 0)
			{
				XmlNode tokens = root.AppendChild(doc.CreateElement("tokens", ParserConfig.EcmaDocNamespace));
				foreach (var info in this.Tokens.Values)
				{
					tokens.AppendChild(info.ToXml(doc));
				}
			}
			if (this.ParseOrder.Count > 0)
			{
				XmlNode modes = root.AppendChild(doc.CreateElement("modes", ParserConfig.EcmaDocNamespace));
				foreach (var key in this.ParseOrder.Keys)
				{
					var mode = (XmlElement)modes.AppendChild(doc.CreateElement("mode", ParserConfig.EcmaDocNamespace));
					mode.SetAttribute("name", key.ToString());
					mode.SetAttribute("order", this.ParseOrder[key].Join(","));
				}
			}
			if (this.Expressions.Count > 0)
			{
				XmlNode expressions = root.AppendChild(doc.CreateElement("expressions", ParserConfig.EcmaDocNamespace));
				foreach (var info in this.Expressions.Values)
				{
					expressions.AppendChild(info.ToXml(doc));
				}
			}

			// append the formats inside a format element, where ParseXml reads them
			XmlNode format = root.AppendChild(doc.CreateElement("format", ParserConfig.EcmaDocNamespace));
			format.AppendChild(doc.CreateElement("ConstructorSynopsis", ParserConfig.EcmaDocNamespace)).InnerText = this.ConstructorSynopsis;
			format.AppendChild(doc.CreateElement("VariableSynopsis", ParserConfig.EcmaDocNamespace)).InnerText = this.VariableSynopsis;
			format.AppendChild(doc.CreateElement("VariableSynopsisGlobal", ParserConfig.EcmaDocNamespace)).InnerText = this.VariableSynopsisGlobal;
			format.AppendChild(doc.CreateElement("PropertySynopsis", ParserConfig.EcmaDocNamespace)).InnerText = this.PropertySynopsis;
			format.AppendChild(doc.CreateElement("FunctionSynopsisFull", ParserConfig.EcmaDocNamespace)).InnerText = this.FunctionSynopsisFull;
			format.AppendChild(doc.CreateElement("FunctionSynopsisBase", ParserConfig.EcmaDocNamespace)).InnerText = this.FunctionSynopsisBase;
			format.AppendChild(doc.CreateElement("ReturnValueFormat", ParserConfig.EcmaDocNamespace)).InnerText = this.ReturnValueFormat;
			format.AppendChild(doc.CreateElement("ArgumentFormat", ParserConfig.EcmaDocNamespace)).InnerText = this.ArgumentFormat;
			format.AppendChild(doc.CreateElement("CommaFormat", ParserConfig.EcmaDocNamespace)).InnerText = this.CommaFormat;
			format.AppendChild(doc.CreateElement("LinkFormat", ParserConfig.EcmaDocNamespace)).InnerText = this.LinkFormat;

			return doc;
		}

		/// <summary>
		/// Merges configNode into target. Each element present overwrites the matching setting and
		/// each absent one leaves target unchanged, so a local config needs to list only its
		/// overrides.
		/// </summary>
		private static void ParseXml(XmlNode configNode, ParserConfig target)
		{
			if (configNode == null)
				throw new ArgumentNullException("configNode");
			XmlNamespaceManager nsman = NamespaceManager;

			var formatNode = configNode.SelectSingleNode("c:format", nsman);
			if (formatNode != null)
			{
				XmlNode nn;
				// A format is replaced only when its element exists; an empty element sets an
				// empty string.
				if ((nn = formatNode.SelectSingleNode("c:ConstructorSynopsis", nsman)) != null)
					target.ConstructorSynopsis = nn.InnerText;
				if ((nn = formatNode.SelectSingleNode("c:FunctionSynopsisFull", nsman)) != null)
					target.FunctionSynopsisFull = nn.InnerText;
				if ((nn = formatNode.SelectSingleNode("c:FunctionSynopsisBase", nsman)) != null)
					target.FunctionSynopsisBase = nn.InnerText;
				if ((nn = formatNode.SelectSingleNode("c:VariableSynopsis", nsman)) != null)
					target.VariableSynopsis = nn.InnerText;
				if ((nn = formatNode.SelectSingleNode("c:VariableSynopsisGlobal", nsman)) != null)
					target.VariableSynopsisGlobal = nn.InnerText;
				if ((nn = formatNode.SelectSingleNode("c:PropertySynopsis", nsman)) != null)
					target.PropertySynopsis = nn.InnerText;
				if ((nn = formatNode.SelectSingleNode("c:ReturnValueFormat", nsman)) != null)
					target.ReturnValueFormat = nn.InnerText;
				if ((nn = formatNode.SelectSingleNode("c:ArgumentFormat", nsman)) != null)
					target.ArgumentFormat = nn.InnerText;
				if ((nn = formatNode.SelectSingleNode("c:CommaFormat", nsman)) != null)
					target.CommaFormat = nn.InnerText;
				if ((nn = formatNode.SelectSingleNode("c:LinkFormat", nsman)) != null)
					target.LinkFormat = nn.InnerText;
			}

			// Only c:token elements inside a direct c:tokens child are read; the same holds for
			// expressions and modes.
			XmlNodeList tokens = configNode.SelectNodes("c:tokens/c:token", nsman);
			XmlNodeList exprs = configNode.SelectNodes("c:expressions/c:expression", nsman);
			XmlNodeList modes = configNode.SelectNodes("c:modes/c:mode", nsman);

			// parse tokens
			foreach (XmlElement token in tokens)
			{
				string name = token.GetAttribute("name");
				// replace item being overridden
				if (target.Tokens.ContainsKey(name))
					target.Tokens[name] = new TokenInfo(token);
				else
					target.Tokens.Add(name, new TokenInfo(token));
			}

			// parse expressions
			foreach (XmlElement expr in exprs)
			{
				string name = expr.GetAttribute("name");
				// A matching name replaces the inherited expression, and the new ExpressionInfo
				// compiles its pattern here.
				if (target.Expressions.ContainsKey(name))
					target.Expressions[name] = new ExpressionInfo(expr);
				else
					target.Expressions.Add(name, new ExpressionInfo(expr));
			}

			// parse modes
			foreach (XmlElement mode in modes)
			{
				// Mode names match ParseMode members ignoring case; an unknown name makes
				// Enum.Parse throw ArgumentException.
				var key = (ParseMode) Enum.Parse(typeof (ParseMode), mode.GetAttribute("name"), true);
				string[] value = mode.GetAttribute("order").Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
				for (int j = 0; j < value.Length; j++)
				{
					value[j] = value[j].Trim();
				}
				// A mode given again replaces its whole order; the old and new lists are not
				// merged.
				if (target.ParseOrder.ContainsKey(key))
					target.ParseOrder[key] = value;
				else
					target.ParseOrder.Add(key, value);
			}

			// On the global load ExternalTypes starts null, so there it is always set, and left
			// empty when c:types is absent.
			XmlElement types = configNode.SelectSingleNode("c:types", nsman) as XmlElement;
			// Like the formats, a local config without c:types keeps the inherited types.
			if (types != null || target.ExternalTypes == null)
				target.ExternalTypes = new ExternalTypeConfiguration(types);
		}
		/// <summary>
		/// Events without an exception are ignored. Any other event is rethrown as an
		/// XmlSchemaValidationException that carries its severity and message, which makes the
		/// constructor fail.
		/// </summary>
		private static System.Xml.Schema.ValidationEventHandler validationHandler = (sender, e) =>
			{
				if (e.Exception != null)
				{
					System.Xml.Schema.XmlSchemaValidationException ex =
						new System.Xml.Schema.XmlSchemaValidationException(
							string.Format("Project schema validation {0}: {1}", e.Severity, e.Message), e.Exception);
					throw ex;
				}
			};
		/// <summary>
		/// One lock guards the global load and both handler tables, so building one of them holds
		/// up the others until it is done.
		/// </summary>
		private static readonly object lockObj = new object();
	}
}
