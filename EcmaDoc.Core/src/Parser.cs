/*
 * Turns one JavaScript file into a tree of code items. PrepareSourceCode keeps only the code in <%
 * %> or <script> blocks if there are any. It replaces doc comments and string literals with
 * numbered placeholders such as [comment0] and [string3], and drops other comments. It then tags
 * each brace pair with numbered @#N#@ markers and moves function bodies and object literals into
 * tables behind [functionN] and [literalN]. ParseString runs the configured expressions for a
 * parse mode over that text and passes each match to a named handler through a ParseContext.
 * Handlers call back into GetValue, AddMember and GetItem to restore text and build members; all
 * tables and counters are instance fields that ParseFile resets per file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using EcmaDoc.Core.Configuration;
using EcmaDoc.Core.Items;

namespace EcmaDoc.Core
{
    public class Parser
    {
        /// <summary>
        /// Matches only a brace pair with no braces inside, so each pass of the loop in
        /// PrepareSourceCode rewrites the innermost blocks.
        /// </summary>
        private readonly static Regex braceExp = new Regex(@"\{([^{}]*?)\}", RegexOptions.Compiled);

        /// <summary>
        /// A function header followed by a block whose opening and closing markers carry the same
        /// number (the \2 back-reference), so group 3 is exactly that function's body and group 1
        /// its header.
        /// </summary>
        private readonly static Regex functExpRegular = new Regex("(function\\s*[\\w\\.\\$]*?\\s*\\([\\w\\.$\\s,]*?\\))\\s*@#(\\d+)#@([\\s\\S]*)@#(\\2)#@", RegexOptions.Compiled);

        /// <summary>
        /// A marked block, optionally starting with a name or a "[stringN]:" key, up to the closing
        /// marker with the same number; group 2 is its content.
        /// </summary>
        private readonly static Regex literalExpr = new Regex(@"@#(\d+)#@\s*((?:(?:[\w$]+)|(?:\[string\d+\])\s*:)?[\s\S]*)@#(\1)#@", RegexOptions.Compiled);

        private readonly static Regex jsdocCommentExpr = new Regex(@"^\s*/\*\*(?!/)([\s\S]*?)\*/", RegexOptions.Multiline | RegexOptions.Compiled);

        private readonly static Regex mlineCommentExpr = new Regex(@"(?<=[^/\\]|^)/\*[^*][\s\S]*?\*/", RegexOptions.Compiled);

        /// <summary>
        /// Line comments, except where the // is followed by another slash or preceded by a slash
        /// or backslash.
        /// </summary>
        private readonly static Regex slineCommentExpr = new Regex(@"(?<=[^/\\]|^)//[^/].*", RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// A single- or double-quoted string whose opening and closing quotes are not escaped by a
        /// single backslash; group 2 is the text without quotes.
        /// </summary>
        private readonly static Regex stringExpr = new Regex("(?<!(?<!\\\\)\\\\)(\\\"|\\\')(.*?(?<!(?<!\\\\)\\\\))\\1", RegexOptions.Compiled);

        /// <summary>
        /// Tags that mark a doc comment as describing the whole document.
        /// </summary>
        private readonly static Regex docCommentExpr = new Regex(@"@document|@namespace|@package", RegexOptions.Compiled);

        /// <summary>
        /// Last number given to a brace block; numbers grow from 1, with inner blocks numbered
        /// before outer ones.
        /// </summary>
        private int braceCount;

        /// <summary>
        /// Count of finished function-mode ParseString calls, used for progress.
        /// </summary>
        private int contextIndex;

        /// <summary>
        /// Index in comments of the document-level comment, or -1 while none is found.
        /// </summary>
        private int docCommentIndex = -1;

        private string sourceCode;

        private string fileName;

        private List<string> comments;

        private List<string> functions;

        private List<string> literals;

        private List<string> strings;

        private ParserProgressEventHandler progressHandler;

        /// <summary>
        /// Subscribers are combined into one multicast delegate that OnParseProgress invokes.
        /// </summary>
        public event ParserProgressEventHandler Progress
        {
            add
            {
                progressHandler = (ParserProgressEventHandler) Delegate.Combine(progressHandler, value);
            }

            remove
            {
                progressHandler = (ParserProgressEventHandler) Delegate.Remove(progressHandler, value);
            }
        }

        public Parser(ParserConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            Config = config;
        }

        public ParserConfig Config { get; private set; }

        public DocumentItem ParseFile(ProjectItem project, string inputPath)
        {
            fileName = Path.GetFileName(inputPath);

            OnParseProgress(new ParseProgressEventArgs(0, fileName));

            var rawContent = File.ReadAllText(inputPath);

            braceCount = 0;
            contextIndex = 0;
            docCommentIndex = -1;
            comments = new List<string>();
            strings = new List<string>();
            functions = new List<string>();
            literals = new List<string>();
            sourceCode = PrepareSourceCode(rawContent);

            var item = new DocumentItem(project, fileName, GetComment(docCommentIndex));
            ParseString(sourceCode, item, ParseMode.Global);

            OnParseProgress(new ParseProgressEventArgs(100, fileName));

            return item;
        }

        /// <summary>
        /// Returns null for an empty or non-numeric index; otherwise behaves like the int overload.
        /// </summary>
        internal string GetComment(string indexString)
        {
            if (string.IsNullOrEmpty(indexString))
            {
                return null;
            }
            int index;
            if (!Int32.TryParse(indexString, out index))
            {
                return null;
            }
            return GetComment(index);
        }

        /// <summary>
        /// Returns null when the index is negative or past the end, so a placeholder that points
        /// nowhere yields null instead of throwing.
        /// </summary>
        internal string GetComment(int index)
        {
            if (index < 0)
            {
                return null;
            }
            if (index >= comments.Count)
            {
                return null;
            }
            else
            {
                return comments[index];
            }
        }

        internal string GetFunction(string indexString)
        {
            if (string.IsNullOrEmpty(indexString))
            {
                return null;
            }
            int index;
            if (!Int32.TryParse(indexString, out index))
            {
                return null;
            }
            return GetFunction(index);
        }

        internal string GetFunction(int index)
        {
            if (index < 0)
            {
                return null;
            }
            if (index >= functions.Count)
            {
                return null;
            }
            else
            {
                return functions[index];
            }
        }

        internal string GetLiteral(string indexString)
        {
            if (string.IsNullOrEmpty(indexString))
            {
                return null;
            }
            int index;
            if (!Int32.TryParse(indexString, out index))
            {
                return null;
            }
            return GetLiteral(index);
        }

        internal string GetLiteral(int index)
        {
            if (index < 0)
            {
                return null;
            }
            if (index >= literals.Count)
            {
                return null;
            }
            else
            {
                return literals[index];
            }
        }

        internal string GetString(string indexString)
        {
            if (string.IsNullOrEmpty(indexString))
            {
                return null;
            }
            int index;
            if (!Int32.TryParse(indexString, out index))
            {
                return null;
            }
            return GetString(index);
        }

        internal string GetString(int index)
        {
            if (index < 0)
            {
                return null;
            }
            if (index >= strings.Count)
            {
                return null;
            }
            else
            {
                return strings[index];
            }
        }

        /// <summary>
        /// Replaces each [stringN], [commentN], [functionN] and [literalN] in value with the stored
        /// text. For example, "x = [string0]" with strings[0] "abc" gives "x = abc", since quotes
        /// were dropped when the string was stored. It is a single pass, so placeholders inside
        /// restored text stay as they are.
        /// </summary>
        internal string GetValue(string value)
        {
            return
                    Regex.Replace(value, @"\[(string|comment|function|literal)(\d+)\]",
                              m =>
                              {
                                  var type = m.Groups[1].Value;
                                  var indexStr = m.Groups[2].Value;
                                  switch (type)
                                  {
                                      case "comment":
                                          return GetComment(indexStr);
                                      case "function":
                                          return GetFunction(indexStr);
                                      case "literal":
                                          return GetLiteral(indexStr);
                                      case "string":
                                          return GetString(indexStr);
                                  }
                                  // Only reached for a type outside the four in the pattern, which
                                  // cannot match; the placeholder is returned unchanged.
                                  return m.Groups[0].Value;
                              });
        }

        internal void ParseString(string contents, CodeItem item, ParseMode mode)
        {
            // One context is shared by every match in this call; its Regex and Match are
            // overwritten before each handler runs.
            var ctx = new ParseContext(this, mode, item);

            // Actions run in the configured order for this mode, each over the same unchanged
            // contents.
            foreach (var parseAction in Config.ParseOrder[mode])
            {
                var exprInfo = Config.Expressions[parseAction];

                if (!Config.MatchHandlers.ContainsKey(exprInfo.HandlerName))
                {
                    Log.WriteLine(LogCategory.Error, "There is no match handler registered with name {0}", exprInfo.HandlerName);
                    // An unknown handler name ends this call at once, skipping later actions and
                    // the progress update below.
                    return;
                }

                var handler = Config.MatchHandlers[exprInfo.HandlerName];

                // Replace is used only to visit each match; its result is discarded and contents
                // stays as it was.
                exprInfo.Expression.Replace(contents,
                                            match =>
                                            {
                                                ctx.Regex = exprInfo.Expression;
                                                ctx.Match = match;

                                                Log.WriteLine("ParserMatch: ({0})   {1}", exprInfo.HandlerName,
                                                              match.Value.Replace("\n", @"\n"));

                                                handler(ctx);

                                                return null;
                                            });
            }

            // Only function-mode calls advance the counter, so progress is measured against the
            // number of stored functions.
            if (mode == ParseMode.FunctionPublic || mode == ParseMode.FunctionConstructor)
            {
                contextIndex++;
                OnParseProgress(new ParseProgressEventArgs(GetPercentDone(contextIndex), fileName));
            }
        }

        /// <summary>
        /// Finds the owner and visibility for member and adds it under the last part of statement.
        /// For "Foo.prototype.bar" the parts are ["Foo", "prototype.bar"]. The owner is the Foo
        /// item that GetOwnerItem finds or creates, and the member is added as "bar" with Prototype
        /// visibility.
        /// </summary>
        internal CodeItem AddMember(CodeItem item, CodeItem member, string statement, MatchFlags flags)
        {
            if (string.IsNullOrEmpty(statement))
                throw new ArgumentNullException(statement);

            var isPrivate = (flags & MatchFlags.Private) != 0;
            var isLiteral = (flags & MatchFlags.Literal) != 0;
            var isProto = (flags & MatchFlags.Prototype) != 0;

            var statementParts = SplitStatement(statement, true);
            var name = statementParts[statementParts.Count - 1];

            // Private and literal members belong to item itself; others are placed under the path
            // named in the statement.
            var currentItem = isPrivate || isLiteral ? item : GetOwnerItem(item, statement);
            var visibility = Visibility.Static;

            // An explicit visibility is kept only when the owner already has a group for it.
            if (member.Visibility != Visibility.Default && currentItem.MemberGroups.ContainsKey(member.Visibility))
            {
                visibility = member.Visibility;
            }
            else
            {
                if (isPrivate)
                    visibility = Visibility.Private;

                // Later checks override earlier ones: a "prototype." name wins over Instance,
                // which wins over Private.
                if ((isLiteral && !isProto) || statementParts[0] == "this") visibility = Visibility.Instance;
                if (name.StartsWith("prototype."))
                {
                    visibility = Visibility.Prototype;
                    name = name.Replace("prototype.", string.Empty);
                }
            }

            Log.WriteLine("Adding {0} to {1}", name, currentItem.ExpandedName);

            return currentItem.AddMember(name, visibility, member);
        }

        /// <summary>
        /// "this" alone resolves to fromItem; otherwise every part is walked, so the result is the
        /// item the full path names.
        /// </summary>
        internal CodeItem GetItem(CodeItem fromItem, string statement)
        {
            if (statement == "this")
            {
                return fromItem;
            }
            return GetItem(fromItem, statement, false);
        }

        /// <summary>
        /// Walks all parts except the last, so the result is the item the final name belongs to; a
        /// one-part statement gives fromItem.
        /// </summary>
        internal CodeItem GetOwnerItem(CodeItem fromItem, string statement)
        {
            return GetItem(fromItem, statement, true);
        }

        /// <summary>
        /// Walks the dotted path from fromItem, descending into existing members and creating
        /// missing ones. The visibility for created items starts as Static at document level and
        /// Public elsewhere, and carries over from one part to the next.
        /// </summary>
        private static CodeItem GetItem(CodeItem fromItem, string statement, bool parentItem)
        {
            var currentItem = fromItem;
            Visibility visibility = fromItem is DocumentItem ? Visibility.Static : Visibility.Public;
            var nameParts = SplitStatement(statement, false);

            if (parentItem && nameParts.Count == 1)
            {
                return currentItem;
            }
            else
            {
                for (int i = parentItem ? nameParts.Count - 1 : nameParts.Count, j = 0; j < i; j++)
                {
                    var name = nameParts[j];

                    // "this" restarts the walk at fromItem and makes later created items Instance
                    // members.
                    if (name == "this")
                    {
                        currentItem = fromItem;
                        visibility = Visibility.Instance;
                    }
                    else
                    {
                        // "Foo.prototype" is looked up as "Foo", and it sets Prototype visibility
                        // only when the current item is itself named Foo.
                        if (name.EndsWith(".prototype"))
                        {
                            name = name.Split('.')[0];
                            if (currentItem.Name == name)
                                visibility = Visibility.Prototype;
                        }
                        if (currentItem.HasMember(name))
                        {
                            currentItem = currentItem.GetMember(name);
                        }
                        else
                        {
                            // The new item is named by the path so far without ".prototype"; for
                            // example, parts ["A", "B", "c"] at j = 1 give "A.B".
                            var tempName = nameParts.GetRange(0, j + 1).Join(".").Replace(".prototype", string.Empty);
                            CodeItem tempItem;
                            // A statement that assigns through ".prototype." makes the missing
                            // item a function; otherwise it becomes an object.
                            if (statement.Contains(".prototype."))
                            {
                                tempItem = new FunctionItem(currentItem, tempName);
                            }
                            else
                            {
                                tempItem = new ObjectItem(currentItem, tempName);
                            }
                            // Below document level a Public visibility turns Static for created
                            // items and stays so for later parts.
                            if (!(currentItem is DocumentItem) && visibility == Visibility.Public)
                            {
                                visibility = Visibility.Static;
                            }
                            tempItem.IsVirtual = true;
                            currentItem = currentItem.AddMember(name, visibility, tempItem);
                        }
                    }
                }
                return currentItem;
            }
        }

        /// <summary>
        /// Splits on dots and joins "prototype" to a neighbour. For "a.prototype.b", protoPrepend
        /// true gives ["a", "prototype.b"] and false gives ["a.prototype", "b"]. A "prototype"
        /// right after an entry that already contains "prototype" stays a plain part.
        /// </summary>
        private static List<string> SplitStatement(string statement, bool protoPrepend)
        {
            var list = new List<string>();
            var nameParts = statement.Split('.');
            for (var i = 0; i < nameParts.Length; i++)
            {
                var name = nameParts[i];
                if (name == "prototype" && (list.Count == 0 || !list[list.Count - 1].Contains("prototype")))
                {
                    if (protoPrepend)
                    {
                        i = i + 1;
                        // A trailing "prototype" has no name to join and is dropped.
                        if (i > nameParts.Length - 1) break;
                        list.Add("prototype." + nameParts[i]);
                    }
                    else if (list.Count != 0) list[list.Count - 1] += ".prototype";
                }
                else
                {
                    list.Add(name);
                }
            }
            return list;
        }

        /// <summary>
        /// Scales index against the number of stored functions. With 50 functions the interval is
        /// 0.5, so index 10 gives 20; an index past the count is capped, giving 100.
        /// </summary>
        private int GetPercentDone(int index)
        {
            var interval = functions.Count / 100.0F;
            if (index > functions.Count)
            {
                index = functions.Count;
            }
            return Convert.ToInt32(Math.Round(index / interval));
        }

        /// <summary>
        /// Bodies are marked recursively before being stored, so nested functions get lower indices
        /// and an outer body holds [functionN] for each inner function. The header stays in the
        /// text in front of its placeholder.
        /// </summary>
        private void MarkFunctions(ref string source)
        {
            source = functExpRegular.Replace(source, m =>
            {
                string funcBody = m.Groups[3].Value;
                MarkFunctions(ref funcBody);
                functions.Add(funcBody);
                return m.Groups[1].Value + "[function" + (functions.Count - 1) + "]";
            });
        }

        /// <summary>
        /// Replaces each remaining marked block, inner ones first, with a [literalN] placeholder
        /// whose table entry holds its content.
        /// </summary>
        private void MarkLiterals(ref string source)
        {
            source = literalExpr.Replace(source, m =>
            {
                string funcBody = m.Groups[2].Value;
                MarkLiterals(ref funcBody);
                literals.Add(funcBody);
                return string.Format("[literal{0}]", literals.Count - 1);
            });
        }

        /// <summary>
        /// Function bodies left the text before MarkLiterals ran, so the blocks inside them are
        /// marked here.
        /// </summary>
        private void MarkFunctionLiterals()
        {
            for (int i = 0; i < functions.Count; i++)
            {
                string value = functions[i];
                MarkLiterals(ref value);
                functions[i] = value;
            }
        }

        private void OnParseProgress(ParseProgressEventArgs e)
        {
            if (progressHandler != null)
            {
                progressHandler.Invoke(this, e);
            }
        }

        /// <summary>
        /// Each replacement step relies on the ones before it. Doc comments go first so quotes
        /// inside them are not read as strings. Strings go before the other comments so a "//"
        /// inside a string is not stripped.
        /// </summary>
        private string PrepareSourceCode(string inputString)
        {
            var parsedValue = String.Empty;
            braceCount = 0;
            comments = new List<string>();
            functions = new List<string>();
            literals = new List<string>();
            strings = new List<string>();
            var sourceBuilder = new StringBuilder();
            // If any <% %> block exists, only the contents of such blocks are used. Otherwise
            // <script> blocks are used if present, and failing that the whole text. Blocks are
            // appended with no separator.
            if (Regex.Match(inputString, @"<%[\s\S]+%>", RegexOptions.IgnoreCase).Success)
            {
                // Replace is called only for its callback; its return value is ignored.
                Regex.Replace(inputString, @"<%([\s\S]*?)%>", codePart =>
                {
                    sourceBuilder.Append(codePart.Groups[1]);
                    return null;
                });
            }
            else
            {
                if (Regex.Match(inputString, @"<script[\s\S]+</script>", RegexOptions.IgnoreCase).Success)
                {
                    Regex.Replace(inputString, @"<script[\s\S]*?>([\s\S]*?)</script>", codePart =>
                    {
                        sourceBuilder.Append(codePart.Groups[1]);
                        return null;
                    });
                }
                else
                {
                    sourceBuilder.Append(inputString);
                }
            }
            parsedValue = sourceBuilder.ToString();
            // Carriage returns are removed so every pattern sees \n line endings.
            parsedValue = Regex.Replace(parsedValue, @"\r", string.Empty);
            parsedValue = jsdocCommentExpr.Replace(parsedValue, match =>
            {
                // When several comments carry a document tag, the last one wins.
                if (docCommentExpr.Match(match.Groups[1].Value).Success)
                {
                    docCommentIndex = comments.Count;
                }
                comments.Add(match.Groups[1].Value);
                return "[comment" + (comments.Count - 1) + "]";
            });
            parsedValue = stringExpr.Replace(parsedValue, codePart =>
            {
                strings.Add(codePart.Groups[2].Value);
                return "[string" + (strings.Count - 1) + "]";
            });
            parsedValue = mlineCommentExpr.Replace(parsedValue, string.Empty);
            parsedValue = slineCommentExpr.Replace(parsedValue, string.Empty);
            // Each pass numbers the blocks that have no braces left inside. For "{a{b}}" the first
            // pass gives "{a@#1#@b@#1#@}" and the second gives "@#2#@a@#1#@b@#1#@@#2#@".
            while (braceExp.Match(parsedValue).Success)
            {
                parsedValue = braceExp.Replace(parsedValue, codeBlock => string.Format("@#{0}#@{1}@#{0}#@", ++braceCount, codeBlock.Groups[1].Value));
            }
            // Functions are taken out before literals so that a function's block becomes
            // [functionN] rather than [literalN].
            MarkFunctions(ref parsedValue);
            MarkLiterals(ref parsedValue);
            MarkFunctionLiterals();
            return parsedValue;
        }
    }
}
