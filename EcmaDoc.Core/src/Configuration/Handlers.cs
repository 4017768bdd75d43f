/*
 * Static handlers that ParserConfig finds by reflection through their MatchHandler and
 * TokenHandler attribute names. Match handlers take a ParseContext whose regex groups carry keys
 * into the parser's stored strings, comments, literals and function bodies. They build CodeItem
 * objects and attach them with MatchFlags through the parser's AddMember. For function bodies and
 * object literals they call ParseString again on the extracted text, so parsing recurses under the
 * new item in a new ParseMode. Token handlers take a CodeItem and a TokenMatch and set arguments,
 * properties, events, return value, type, visibility or item kind on that item.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using EcmaDoc.Core.Items;

namespace EcmaDoc.Core.Configuration
{
	public static class Handlers
	{
		/// <summary>
		/// Matches a literal dot; FunctionHandler uses it to tell a dotted assignment target such
		/// as "a.b" from a plain name.
		/// </summary>
		private static readonly Regex dotExpr = new Regex(@"\.");

		[MatchHandler("FunctionHandler")]
		internal static void FunctionHandler(ParseContext context)
		{
			// A group that took no part in the match gives an empty Value, so none of the strings
			// read below is null.
			GroupCollection gc = context.Match.Groups;
			string comment = gc["CommentIndex"].Value;
			string varDecl = gc["VarDecl"].Value;
			string newKeyword = gc["NewKeyword"].Value;
			string args = gc["FunctArgs"].Value;
			// FunctIndex and CommentIndex are keys, not text; GetFunction and GetComment turn them
			// into the stored body and comment.
			string functIndex = gc["FunctIndex"].Value;
			string functDeclLeft = gc["FunctDeclLeft"].Value;
			string functDeclRight = gc["FunctDeclRight"].Value;
			string functCall = gc["FunctCall"].Value;
			// see if we are in a surrounding bracket hack
			string surrounded = gc["SurroundingBracket"].Value;
			bool isSurrounded = !string.IsNullOrEmpty(surrounded);

			// second see if this is an IIF
			if (functDeclLeft == String.Empty && functDeclRight == String.Empty)
			{
				// With neither a left nor a right name, the function is named AnonymousName and
				// treated as surrounded, so it takes the IIF path below.
				functDeclRight = ParserConfig.AnonymousName;
				isSurrounded = true;
			}
			// The left, assigned name wins over the function's own name; e.g. for "myObj.method =
			// function()" the name is "myObj.method".
			string functName = (functDeclLeft.Length != 0) ? functDeclLeft : functDeclRight;
			string functBody = context.Parser.GetFunction(functIndex);

			// A var declaration or a surrounding bracket makes the function private from the
			// start. The branches below only set isPrivate to true and never clear it.
			bool isPrivate = (varDecl.Length != 0 || !string.IsNullOrEmpty(surrounded));
			bool isLiteral = context.Mode == ParseMode.Literal;
			bool isGlobal = context.Mode == ParseMode.Global;
			bool isNewFunct = newKeyword.Length != 0; // is using the "new" 'operator'
			bool isAnon = functDeclLeft.Length == 0; // anonymous function, i.e. "new handler()", "[anonfunction]()", "(function(){}())", etc
			bool isAnonMethod = functDeclRight.Length == 0; // anonymous method, i.e. "myObj.method = function()"
			// A dot in the left name marks a dotted assignment such as "a.b = function", which
			// stays public outside the global and literal modes.
			bool isMethod = dotExpr.IsMatch(functDeclLeft);
			
			// if it's a call, ignore namespace, still parse it
			if (!string.IsNullOrEmpty(functCall) && string.IsNullOrEmpty(newKeyword))
			{
				// A plain call not made with "new" is private in every mode.
				isPrivate = true;
			}
			else if (!isGlobal && !isLiteral)
			{
				// outside the global or literal context, anything but a dotted assignment is private
				if (isSurrounded || !isMethod)
				{
					isPrivate = true;
				}
			}

			// These flags tell the parser's AddMember how to place the member.
			MatchFlags mf = MatchFlags.None;
			if (isPrivate)
				mf |= MatchFlags.Private;
			if (isLiteral)
				mf |= MatchFlags.Literal;
			
			CodeItem currentItem = context.Object;

			// ignore private surround functions that aren't documented
			if (isSurrounded)
			{
				// Returning here also skips parsing the body, so nothing declared inside an
				// undocumented private surrounded function is recorded.
				if (isPrivate && string.IsNullOrEmpty(comment))
				{
					return;
				}
			}
			
			// IIF FUNCTIONS
			if (isSurrounded)
			{
				if (!string.IsNullOrEmpty(functBody))
				{
					// The body is parsed into a throwaway FunctionItem in the current mode. Its
					// members are then copied onto the current item as private, so declarations
					// inside an immediately invoked function appear on the enclosing item.
					var newCtxt = new FunctionItem(currentItem, "temp");
					context.Parser.ParseString(functBody, newCtxt, context.Mode);
					foreach (var member in newCtxt.Members)
					{
						currentItem.AddMember(member.Name, Visibility.Private, member);
					}
				}
				// A surrounded function never gets an item of its own, whether or not it has a
				// body.
				return;
			}

			// set up a new function item variable
			CodeItem newFunctionCtxt;
			// With "new", the item is an ObjectItem with no argument list rather than a
			// FunctionItem.
			if (isNewFunct)
			{
				newFunctionCtxt = new ObjectItem(currentItem, functName, context.Parser.GetComment(comment));
			}
			else
			{
				newFunctionCtxt = new FunctionItem(currentItem, functName, context.Parser.GetComment(comment), args);
			}

			// PROCESSING
			if (functDeclLeft.Length != 0)
			{
				// Exactly one of the two AddMember calls runs: it uses the left name when there is
				// one, else the right. The case with neither name returned above.
				context.Parser.AddMember(currentItem, newFunctionCtxt, functDeclLeft, mf);
			}
			// if we don't have a left name but a right one, add it under the right name
			if (isAnon && !isAnonMethod)
			{
				context.Parser.AddMember(currentItem, newFunctionCtxt, functDeclRight, mf);
			}
			// parse the functions contained within the body
			if (!string.IsNullOrEmpty(functBody))
			{
				// The body is parsed under the new item. IsConstructor, which the SetIsConstructor
				// token handler sets, selects FunctionConstructor mode instead of FunctionPublic.
				context.Parser.ParseString(functBody, newFunctionCtxt, newFunctionCtxt.IsConstructor ? ParseMode.FunctionConstructor : ParseMode.FunctionPublic);
			}
		}

		[MatchHandler("NamespaceHandler")]
		internal static void NamespaceHandler(ParseContext context)
		{
			GroupCollection gc = context.Match.Groups;
			// StringIndex is a key to a stored string literal. The namespace is recorded on the
			// owning document and skipped when the item has no owner document.
			string str = context.Parser.GetString(gc["StringIndex"].Value);
			string comment = context.Parser.GetComment(gc["CommentIndex"].Value);
			DocumentItem doc = context.Object.OwnerDocument;
			if (doc != null)
			{
				doc.AddNamespace(str, comment);
			}
		}

		[MatchHandler("GenericHandler")]
		internal static void GenericHandler(ParseContext context)
		{
			GroupCollection gc = context.Match.Groups;
			string comment = gc["CommentIndex"].Value;
			string varDecl = gc["VarDecl"].Value;
			string varName = gc["VarName"].Value;

			// A var declaration is private except in Global mode, where it stays public.
			bool isPrivate = (varDecl != String.Empty && !(context.Mode == ParseMode.Global));

			CodeItem currentItem = context.Object;

			MatchFlags mf = MatchFlags.None;
			if (isPrivate)
			{
				mf |= MatchFlags.Private;
			}
			if (context.Mode == ParseMode.Literal)
				mf |= MatchFlags.Literal;
			// Every generic match becomes an ObjectItem, whatever value was assigned.
			CodeItem generic = new ObjectItem(currentItem, varName, context.Parser.GetComment(comment));
			context.Parser.AddMember(currentItem, generic, varName, mf);
		}

		[MatchHandler("LiteralHandler")]
		internal static void LiteralHandler(ParseContext context)
		{
			GroupCollection gc = context.Match.Groups;
			string comment = gc["CommentIndex"].Value;
			string varName = gc["VarName"].Value;
			string literalIndex = gc["LiteralIndex"].Value;
			string prototype = gc["Prototype"].Value;
			// A non-empty Prototype group marks the literal as a prototype assignment, adding the
			// Prototype flag and the visibility move below.
			bool isProto = (prototype.Length != 0);

			string literalStr = context.Parser.GetLiteral(literalIndex);

			CodeItem currentItem = context.Object;

			CodeItem generic = new ObjectItem(currentItem, varName, context.Parser.GetComment(comment));

			MatchFlags mf = MatchFlags.Literal;
			if (isProto)
				mf |= MatchFlags.Prototype;

			// if not in a literal context, get the inheritance item
			if (context.Mode != ParseMode.Literal)
			{
				// Outside Literal mode, GetOwnerItem resolves the parent from the variable name
				// instead of using the current context. Inside a literal, members go straight onto
				// the enclosing literal item.
				currentItem = context.Parser.GetOwnerItem(currentItem, varName);
			}

			// The item returned by AddMember, not necessarily the ObjectItem created above,
			// receives the literal's members, which are parsed in Literal mode.
			CodeItem item = context.Parser.AddMember(currentItem, generic, varName, mf);
			context.Parser.ParseString(literalStr, item, ParseMode.Literal);

			// The move must follow ParseString, because only members already present are moved
			// from Instance to Prototype visibility.
			if (isProto)
				item.MoveMembers(Visibility.Instance,Visibility.Prototype);
		}

		[MatchHandler("NewStatementHandler")]
		internal static void NewStatementHandler(ParseContext context)
		{
			GroupCollection gc = context.Match.Groups;
			string comment = gc["CommentIndex"].Value;
			string varDecl = gc["VarDecl"].Value;
			string varName = gc["VarName"].Value;
			string varValue = gc["VarValue"].Value;
			// Unlike GenericHandler, a var declaration here makes the item private in every mode,
			// and no Literal flag is ever set.
			bool isPrivate = (varDecl != String.Empty);

			CodeItem currentItem = context.Object;
			var generic = new ObjectItem(currentItem, varName, context.Parser.GetComment(comment));
			// The raw VarValue text becomes the item's type without going through GetValue.
			generic.Type = varValue;

			MatchFlags mf = MatchFlags.None;
			if (isPrivate)
			{
				mf |= MatchFlags.Private;
			}
			context.Parser.AddMember(context.Object, generic, varName, mf);
		}

		[MatchHandler("InheritanceStatement")]
		internal static void InheritanceStatementHandler(ParseContext context)
		{
			GroupCollection gc = context.Match.Groups;
			string varName = gc["VarName"].Value;
			string varValue = context.Parser.GetValue(gc["VarValue"].Value);
			// The base type value is resolved through GetValue, and it is added to the existing
			// item that GetItem finds for VarName under the current context.
			CodeItem item = context.Parser.GetItem(context.Object, varName);
			item.AddBaseType(varValue);
		}

		[MatchHandler("ObjectPropHandler")]
		internal static void ObjectPropHandler(ParseContext context)
		{
			GroupCollection gc = context.Match.Groups;
			string comment = gc["CommentIndex"].Value;
			string varName = gc["PropDecl"].Value;
			CodeItem currentItem = context.Object;
			CodeItem code = new ObjectItem(currentItem, varName, context.Parser.GetComment(comment));
			// Properties are added with no flags, so this handler never marks them private or
			// literal, whatever the mode.
			context.Parser.AddMember(currentItem, code, varName, MatchFlags.None);
		}

		[TokenHandler("AddProperty")]
		internal static void AddProperty(CodeItem item, TokenMatch match)
		{
			// The property's value is the data entry keyed by the token's own name, and the whole
			// data dictionary is passed along as well.
			item.AddProperty(new ItemProperty(match.Name, match.Data[match.Name], match.Data));
		}

		[TokenHandler("AddArgument")]
		internal static void AddArgument(CodeItem item, TokenMatch match)
		{
			// Argument tags apply only to functions; on any other item they are logged as errors
			// and dropped.
			if (!(item is FunctionItem))
			{
				Log.WriteLine(LogCategory.Error, "AddArgument handler called on a non-function context. Context is {0}. Data is: {1}", item.ToString(), match.Value);
				return;
			}
			FunctionItem context = (FunctionItem) item;
			string name = match.Data["Name"];
			string type = match.Data["Type"];
			string description = match.Data["Description"];
			Argument arg;
			// A repeated tag for the same argument name updates the existing Argument, so the last
			// tag's type and description win.
			if (context.DocumentedArguments.ContainsKey(name))
			{
				arg = context.DocumentedArguments[name];
			}
			else
			{
				arg = new Argument(name);
				context.DocumentedArguments.Add(name, arg);
			}
			arg.Type = type;
			arg.Description = description;
		}

		[TokenHandler("AddArguments")]
		internal static void AddArguments(CodeItem item, TokenMatch match)
		{
			if (!(item is FunctionItem))
			{
				Log.WriteLine(LogCategory.Error, "AddArgument handler called on a non-function context. Context is {0}. Data is: {1}", item.ToString(), match.Value);
				return;
			}
			FunctionItem context = (FunctionItem)item;
			string type = match.Data["Type"];
			string range = match.Data["Range"];
			string description = match.Data["Description"];
			// Variable arguments are stored as one type, range and description on the function
			// rather than as a named Argument.
			context.SetVariableArguments(type, range, description);
		}

		[TokenHandler("AddNamespace")]
		internal static void AddNamespace(CodeItem item, TokenMatch match)
		{
			// Only documents hold namespaces. On other items the token is ignored, and so is an
			// empty namespace name.
			if (item is DocumentItem)
			{
				string ns = match.Data["namespace"];
				string description = match.Data["description"];
				if (!string.IsNullOrEmpty(ns))
				{
					((DocumentItem)item).AddNamespace(ns, description);
				}
			}
		}

		[TokenHandler("AddEvent")]
		internal static void AddEvent(CodeItem item, TokenMatch match)
		{
			string name = match.Data["name"];
			string summary = match.Data["summary"];
			string description = match.Data["description"];
			CodeItem evnt = new ObjectItem(item, name);
			evnt.ItemType = ItemType.Event;
			// The event's comment is created for the event item itself, then filled with the
			// token's summary and description.
			evnt.Comment = Comment.Create(evnt);
			evnt.Comment.Summary = summary;
			evnt.Comment.Description = description;
			// The key is "event_" plus the name, so an event "load" is stored as "event_load" and
			// does not share the key "load" with a member of that name.
			item.AddMember("event_" + name, Visibility.Prototype, evnt);
		}

		[TokenHandler("SetReturns")]
		internal static void SetReturns(CodeItem item, TokenMatch match)
		{
			// Return tags on items other than functions are silently ignored.
			if (item is FunctionItem)
			{
				((FunctionItem)item).Returns = new ReturnItem(match.Data["type"], match.Data["description"]);
			}
		}

		[TokenHandler("SetType")]
		internal static void SetType(CodeItem item, TokenMatch match)
		{
			item.Type = match.Data["type"];
		}

		[TokenHandler("SetVisibility")]
		internal static void SetVisibility(CodeItem item, TokenMatch match)
		{
			// An empty value leaves the item's visibility as it was.
			if (String.IsNullOrEmpty(match.Data["value"]))
			{
				return;
			}
			Visibility v = Visibility.Default;
			v.TryParse(match.Data["value"], out v);
			item.Visibility = v;
		}

		[TokenHandler("SetContextType")]
		internal static void SetContextType(CodeItem item, TokenMatch match)
		{
			// As with SetVisibility, an empty value leaves the item type unchanged.
			if (String.IsNullOrEmpty(match.Data["value"]))
			{
				return;
			}
			ItemType v = default(ItemType);
			v.TryParse(match.Data["value"], out v);
			item.ItemType = v;
		}

		[TokenHandler("SetIsConstructor")]
		internal static void SetIsConstructor(CodeItem item, TokenMatch match)
		{
			// A constructor tag also makes the item a class. FunctionHandler reads IsConstructor
			// to parse the body in FunctionConstructor mode.
			item.ItemType = ItemType.Class;
			item.IsConstructor = true;
		}
	}
}
