/*
 * Builds API documentation from source files. Operations found by attribute each run an ordered
 * list of named steps: find the source files, parse them into a ProjectItem tree, move parsed
 * members into their namespaces, resolve type references and inheritance, save the tree as project
 * and index XML, and turn that XML into HTML pages. Every operation goes through ProcessOperation,
 * which creates the shared progressArgs object that steps update and raise through
 * ProcessProgress, and which refuses to start while another run is active. Steps depend on one
 * another through Item and Files, so they must run in the order the operations list them. Type
 * lookups walk up the item tree from the referring member, then fall back to namespace lookup and
 * the configured external types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using log4net;
using EcmaDoc.Core.Configuration;
using EcmaDoc.Core.Items;
using EcmaDoc.Core.Output;
using EcmaDoc.Core.Resources;

namespace EcmaDoc.Core
{
	public class Project
	{
		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the Project class.
		/// </summary>
		/// <exception cref="System.ArgumentException">
		/// Thrown when the ParserConfig is <c>null</c>.
		/// </exception>
		/// <param name="info">The project info.</param>
		internal Project(ProjectInfo info)
		{
			// Only Config is checked here. Info must be assigned before Reset, because Reset
			// builds the new ProjectItem from Info.
			if (info.Config == null)
			{
				throw new ArgumentException("The project configuration cannot be null.", "info");
			}
			
			this.Info = info;
			this.Config = info.Config;
			this.Reset();
		}
		
		#endregion Constructors
		#region Properties

		/// <summary>
		/// Handlers receive the same progressArgs instance on every call of one operation, with its
		/// fields changed between calls, so they should read the values rather than keep the
		/// object.
		/// </summary>
		public event Action<object, ProjectOperationProgressEventArgs> ProcessProgress;

		/// <summary>
		/// Set to true only inside ProcessOperation. It is cleared in a finally block, so a step
		/// that throws does not leave the project locked.
		/// </summary>
		public bool Processing
		{
			get;
			private set;
		}

		public ProjectItem Item
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Filled by DiscoverFiles and emptied by Reset. ParseFiles reads it, and its count sets
		/// the step percentage there.
		/// </summary>
		public List<string> Files
		{
			get;
			private set;
		}

		/// <summary>
		/// Written by Save and read back by RegenerateHtml, so output can be rebuilt without
		/// parsing again.
		/// </summary>
		public string ProjectFilePath
		{
			get { return Info.ExpandOutputPath("project.xml"); }
		}
		
		/// <summary>
		/// Written by Save and loaded by every GenerateHtml run. That file must exist before any
		/// HTML is generated.
		/// </summary>
		public string ProjectIndexPath
		{
			get { return Info.ExpandOutputPath("index.xml"); }
		}

		public ParserConfig Config
		{
			get;
			private set;
		}
		
		public ProjectInfo Info
		{
			get;
			private set;
		}
		
		#endregion Properties
		#region Factory Methods

		public static Project Create()
		{
			return Create(new ProjectInfo());
		}
		
		public static Project Create(string projectPath)
		{
			var projectInfo = new ProjectInfo(projectPath);
			return Create(projectInfo);
		}
		
		public static Project Create(ProjectInfo info)
		{
			return new Project(info);
		}
		
		#endregion Factory Methods
		#region Regex

		/// <summary>
		/// Matches &lt;see type='X'/&gt; or &lt;see type="X"/&gt;. The \1 backreference makes the
		/// closing quote match the opening one.
		/// </summary>
		private static readonly Regex selfClosingSeeExpr = new Regex(@"<see type=('|"")(?'type'.*?)\1\s*/>", RegexOptions.Compiled);

		/// <summary>
		/// Same as the self-closing form but with link text between the tags, captured as 'text'.
		/// </summary>
		private static readonly Regex pairedSeeExpr = new Regex(@"<see type=('|"")(?'type'.*?)\1\s*>(?'text'.*?)</see>", RegexOptions.Compiled);

		private static readonly Regex inlineSeeExpr = new Regex(@"\{@see\s+(?'type'\S+)\}", RegexOptions.Compiled);
		
		/// <summary>
		/// Matches &lt;c&gt;X&lt;/c&gt; only when X has no whitespace, so a single word or dotted
		/// name can be tried as a type.
		/// </summary>
		private static readonly Regex codeSpanTypeExpr = new Regex(@"(?'prefix'<c>)(?'type'\S+)(?'suffix'</c>)", RegexOptions.Compiled);
		
		/// <summary>
		/// Matches any &lt;c&gt;...&lt;/c&gt; span, including ones with spaces. ProcessMarkup uses
		/// it after type linking is done.
		/// </summary>
		private static readonly Regex codeSpanExpr = new Regex(@"<c>(?'type'.*?)</c>", RegexOptions.Compiled);

		#endregion Regex
		#region Logging

		private static readonly ILog log = LogManager.GetLogger(typeof(Project).FullName);
		
		#endregion Logging
		#region Operations

		/// <summary>
		/// Maps each operation's display name to its method. It is filled once by the static
		/// constructor and read by ExecuteOperation.
		/// </summary>
		private static readonly Dictionary<string, MethodInfo> operations = new Dictionary<string, MethodInfo>();

		/// <summary>
		/// Scans public and non-public instance methods for ProjectOperationAttribute and registers
		/// the first attribute found on each.
		/// </summary>
		static Project()
		{
			foreach (var method in typeof(Project).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
			{
				var attr = method.GetCustomAttributes(typeof(ProjectOperationAttribute), true);

				if (attr.Length != 0)
				{
					var operation = (ProjectOperationAttribute) attr[0];
					// Dictionary.Add throws on a duplicate name. Two methods with the same
					// operation name would therefore make the type initializer fail.
					operations.Add(operation.Name, method);
				}
			}
		}
		
		/// <summary>
		/// Looks up the operation by the exact attribute name, for example "Process project", and
		/// throws ArgumentException for an unknown name.
		/// </summary>
		public void ExecuteOperation(string name)
		{
			if (!operations.ContainsKey(name))
			{
				throw new ArgumentException(String.Format("Current project doesn't contain an operation with name '{0}'", name));
			}

			var method = operations[name];
			// The registered methods take no parameters, hence the empty argument array.
			// Exceptions from the method come back wrapped in TargetInvocationException.
			method.Invoke(this, new object[] { });
		}
		
		#endregion Operations
		
		#region Operation Methods
		
		[ProjectOperationAttribute("Process project")]
		internal void ProcessFull()
		{
			// Resets first so Files and Item start empty. This makes DiscoverFiles scan again and
			// ParseFiles fill a fresh tree.
			this.Reset();

			// Each step needs the previous one. Parsing reads Files, merging reads parsed
			// documents, and inheritance reads resolved types. GenerateHtml loads the index that
			// ResolveTypes saves.
			var operation = new ProjectOperation("Process Project", new Dictionary<string, Action>
		    {
				{ Strings.PreparingDestination, PrepareDestination },
		        { Strings.DiscoveringFiles, DiscoverFiles },
		        { Strings.ParsingFiles, ParseFiles },
				{ Strings.MergingResults, MergeResults },
				{ Strings.ResolvingTypes, ResolveTypes },
				{ Strings.ProcessingInheritance, ProcessInheritance },
				{ Strings.ProcessingInheritedMembers, ProcessInheritedMembers },
				{ Strings.GeneratingOutput, GenerateHtml }
		    });

			this.ProcessOperation(operation);

			// Saves the final tree, with inheritance data, over the copy that ResolveTypes wrote
			// earlier.
			this.Save();
		}

		[ProjectOperationAttribute("Process object model")]
		internal void ProcessObjectModel()
		{
			// Same sequence as ProcessFull, but the output folder is not deleted and no HTML is
			// produced.
			this.Reset();

			var operation = new ProjectOperation("Process Object Model", new Dictionary<string, Action>
			{
				{ Strings.DiscoveringFiles, DiscoverFiles },
				{ Strings.ParsingFiles, ParseFiles },
				{ Strings.MergingResults, MergeResults },
				{ Strings.ResolvingTypes, ResolveTypes },
				{ Strings.ProcessingInheritance, ProcessInheritance },
				{ Strings.ProcessingInheritedMembers, ProcessInheritedMembers }
			});

			this.ProcessOperation(operation);

			this.Save();
		}

		[ProjectOperationAttribute("Regenerate output")]
		internal void RegenerateOutput()
		{
			// Does not reset or parse. It relies on project.xml saved by an earlier full or
			// object-model run.
			var operation = new ProjectOperation("Regenerate Output", new Dictionary<string, Action>
		    {
		        { Strings.GeneratingOutput, RegenerateHtml }
		    });

			this.ProcessOperation(operation);
		}

		[ProjectOperationAttribute("Regenerate index")]
		internal void RegenerateIndex()
		{
			// Unlike RegenerateOutput, this builds XML from the in-memory Item, so this instance
			// must already have run a processing operation. On a fresh project, Item is the empty
			// tree from Reset.
			var operation = new ProjectOperation("Regenerate Index", new Dictionary<string, Action>
		    {
		        { Strings.GeneratingOutput, () => GenerateHtml(HtmlPageType.Index) }
		    });

			this.ProcessOperation(operation);
		}

		[ProjectOperationAttribute("Regenerate contents")]
		internal void RegenerateContents()
		{
			var operation = new ProjectOperation("Regenerate Contents", new Dictionary<string, Action>
		    {
		        { Strings.GeneratingOutput, () => GenerateHtml(HtmlPageType.Contents) }
		    });

			this.ProcessOperation(operation);
		}
		
		#endregion Operation Methods
		
		#region Steps

		[OperationStep]
		internal void PrepareDestination()
		{
			// Deletes the whole output folder, files included, so each full run starts from an
			// empty destination.
			if (Directory.Exists(Info.OutputPathFull))
			{
				Log.WriteLine(LogCategory.Debug, @"Deleting directory '{0}'.", Info.OutputPathFull);
				Directory.Delete(Info.OutputPathFull, true);
			}
			
			Log.WriteLine(LogCategory.Debug, @"Creating directory '{0}'.", Info.OutputPathFull);
			Directory.CreateDirectory(Info.OutputPathFull);
		}
		
		[OperationStep]
		internal void DiscoverFiles()
		{
			// Skips discovery when Files already has entries, so a list filled before the step is
			// used as is.
			if (Files == null || Files.Count == 0)
			{
				Files = new List<string>();
				// Each location counts as one unit however many files it yields. With 2 listed
				// files and 1 location, total is 3 and each unit moves the step about 33%.
				var total = Info.Files.Count + Info.Locations.Count;
				int done = 0;

				foreach (string file in Info.Files)
				{
					var resolvedPath = Info.ResolvePath(file);

					Log.WriteLine(LogCategory.Debug, @"Adding statically defined file '{0}' (resolved: {1}) to the list of files to process.", file, resolvedPath);
					Files.Add(resolvedPath);
					
					this.FireProgressEvent(file, 100, this.GetPercentDone(total, ++done));
				}

				foreach (PathInfo pathInfo in Info.Locations)
				{
					var resolvedPath = Info.ResolvePath(pathInfo.Path);
					Log.WriteLine(LogCategory.Debug, @"Scanning path '{0}' (resolved: {1}) for files to process.", pathInfo.Path, resolvedPath);

					// GetFiles resolves the path itself, so resolvedPath here serves only the log
					// line.
					var files = this.GetFiles(pathInfo);
					Log.WriteLine(LogCategory.Debug, @"Adding dynamically discovered files for folder '{0}' (extensions: {1}) to the list of files to process: {2}", pathInfo.Path, pathInfo.Extensions, files.Join(", "));
					Files.AddRange(files);
					
					this.FireProgressEvent(pathInfo.Path, 100, this.GetPercentDone(total, ++done));
				}
			}
		}
		
		[OperationStep]
		internal void ParseFiles()
		{
			try
			{
				// The progress lambda captures this variable, so each parser event reports the
				// step share of the file being parsed.
				int fileIndex = 0;

				ParserProgressEventHandler ppeh = (sender, args) =>
				{
					this.FireProgressEvent(args.FileName, args.PercentDone, this.GetPercentDone(this.Files.Count, fileIndex));
				};
				var parser = new Parser(Config);
				parser.Progress += ppeh;

				foreach (string filePath in this.Files)
				{
					// Incremented before parsing, so while the first of 4 files is parsed the step
					// already reports 25%.
					fileIndex++;
					Log.WriteLine(LogCategory.Debug, "Parsing file '{0}'...", filePath);
					var document = this.ParseFile(this.Item, parser, filePath);
					// Each parsed document is attached to the project item, where MergeResults
					// later reads it.
					Item.AddDocument(document);
				}
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Error parsing files: {0}", ex.Message);
				throw;
			}
		}
		
		[OperationStep]
		internal void MergeResults()
		{
			try
			{
				// All merge work below runs against the object returned by ShallowCopy and its
				// Documents and Namespaces.
				var itemShallowCopy = (ProjectItem)Item.ShallowCopy();
				foreach (var doc in itemShallowCopy.Documents)
				{
					foreach (var ns in doc.Namespaces.Values)
					{
						Log.WriteLine(LogCategory.Debug, @"Adding namespace {0}, found in document {1}.", ns.Name, doc.Name);
						itemShallowCopy.AddNamespace(ns.ExpandedName, ns.Comment);
					}
				}

				var parsedMembers = new List<CodeItem>();
				itemShallowCopy.Documents.ForEach(d => parsedMembers.AddRange(d.MembersRecursive));
				var total = parsedMembers.Count();
				var done = 0;

				Log.WriteLine(LogCategory.Debug, @"Total parsed member count is {0}.", total);

				// Names sort in descending order, so of "app.ui" and "app", "app.ui" is handled
				// first. Members are matched by exact NamePrefix equality.
				var orderedNamespaces = itemShallowCopy.Namespaces.Values.OrderByDescending(ns => ns.Name);
				foreach (var ns in orderedNamespaces)
				{
					if (ns.Name == "global")
						continue;

					var nsMembers = parsedMembers.Where(m => m.NamePrefix == ns.Name);

					foreach (var m in nsMembers)
					{
						this.FireProgressEvent(m.Name, 0, this.GetPercentDone(total, ++done));

						// Virtual members with no children are placeholders and are left where
						// they are. Anything else moves into the namespace.
						if (!m.IsVirtual || m.Members.Count != 0)
						{
							Log.WriteLine(LogCategory.Debug, @"Adding member {0} to namespace {1}.", m.Name, ns.Name);
							// create a real namespace member for the ns
							var parent = m.Parent; // save the parent
							// Private members keep Private. Every other visibility becomes
							// Instance when placed under the namespace.
							var visibility = m.Visibility == Visibility.Private ? Visibility.Private : Visibility.Instance;
							ns.AddMember(m.Name, visibility, m);
							parent.RemoveMember(m.Name);  // remove the temp member

							// note: debug output of parent will break if tree is not populated with full path
							while (parent != null && parent.MemberCount == 0 && !(parent is NamespaceItem))
							{
								parent.Parent.RemoveMember(parent.Name);  // remove empty intermediate values recursively but not the namespace itself!!!
								parent = parent.Parent;
							}
						}

						// The one-argument overload updates only the file percentage and keeps the
						// object name and step percentage just set.
						this.FireProgressEvent(100);
					}
				}

				// add the parsed global object namespace members to the global namespace
				foreach (var doc in itemShallowCopy.Documents)
				{
					// Top-level members of each document go into the global namespace with their
					// own visibility, unlike namespace members above.
					foreach (var m in doc.Members)
					{
						this.FireProgressEvent(m.Name, 0, this.GetPercentDone(total, ++done));

						if (!m.IsVirtual || m.Members.Count != 0)
						{
							Log.WriteLine(LogCategory.Debug, @"Adding member {0} to global namespace.", m.Name);
							itemShallowCopy.GlobalNamespace.AddMember(m.Name, m.Visibility, m);
						}

						this.FireProgressEvent(100);
					}
				}

				// merge static function namespace members into their parents
                foreach (var ns in itemShallowCopy.Namespaces.Values)
				{
					// Only static members nested inside another item qualify. Static members
					// directly under a namespace stay put.
					var staticMembers = ns.MembersRecursive.Where(m => m.Visibility == Visibility.Static && !(m.Parent is NamespaceItem));
					
					foreach (var m in staticMembers)
					{
						var isClass = m.ItemType == ItemType.Class;
						var isEnum = m.ItemType == ItemType.Enumeration;

						// Only classes and enumerations are lifted. Static functions and other
						// kinds keep their place.
						if (!isClass && !isEnum)
						{
							continue;
						}

						var tmpParent = m.Parent;  // save the parent
						var tmpGrandParent = tmpParent.Parent;
						tmpParent.MemberGroups[Visibility.Static].Remove(m.Name);  // remove the temp member
						// The member is renamed with its parent's name as a prefix: a static class
						// Bar under Foo becomes Foo.Bar on Foo's parent.
						m.Name = m.Parent.Name + "." + m.Name;

						Log.WriteLine(LogCategory.Debug, @"Adding static member {0} to {1}.", m.Name, tmpGrandParent.Name);
                        // Re-added to the grandparent as Public regardless of its former Static
                        // visibility.
                        tmpGrandParent.AddMember(m.Name, Visibility.Public, m);
					}
				}

				// Names are collected first and removed afterwards, so Namespaces is not changed
				// while its values are being enumerated. "global" is always kept, even when empty.
				var emptyNamespaceNames = new List<string>();
                foreach (var ns in itemShallowCopy.Namespaces.Values.Where(ns => ns.Name != "global" && ns.MemberCount == 0))
				{
					emptyNamespaceNames.Add(ns.Name);
					Console.WriteLine("Adding empty: " + ns.Name);
				}

				foreach (var name in emptyNamespaceNames)
				{
					Console.WriteLine("Removing empty: " + name);
					itemShallowCopy.Namespaces.Remove(name);
				}
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Error merging results: {0}", ex.Message);
				throw;
			}
		}
		
		[OperationStep]
		internal void ResolveTypes()
		{
			try
			{
				// Visibilities are updated over the whole tree before any resolution, so
				// visibility-based lookups below see final groups.
				Item.MembersRecursive.ForEach(i => i.UpdateMemberVisibilities());
				// Progress runs from 0 to this count. Any extra step from visiting Item itself is
				// capped at 100% by GetPercentDone.
				var stepCount = Item.MemberCountRecursive;
				var currentStep = 0;

				// Declared as null first so the lambda can call itself through the variable for
				// the recursive walk.
				Action<CodeItem> processMember = null;
				processMember = currentMember =>
				{
					Log.WriteLine(LogCategory.Debug, @"Processing types related to {0}", currentMember.FullName);
					FireProgressEvent(currentMember.Name, 0, GetPercentDone(stepCount, ++currentStep));
					
					if (!String.IsNullOrEmpty(currentMember.Type))
					{
						currentMember.TypeUrl = ResolveTypeUrl(currentMember.Type, currentMember);
					}
					
					if (currentMember is FunctionItem)
					{
						var function = (FunctionItem) currentMember;
						
						// Both declared and documented arguments are processed, so a parameter
						// known only from its doc comment still gets a type link.
						var args = new List<Argument>();
						args.AddRange(function.Arguments.Values);
						args.AddRange(function.DocumentedArguments.Values);

						foreach (var argument in args)
						{
							if (!String.IsNullOrEmpty(argument.Type))
							{
								argument.TypeUrl = ResolveTypeUrl(argument.Type, currentMember);
							}

							if (!String.IsNullOrEmpty(argument.Description))
							{
								argument.Description = ProcessString(argument.Description, currentMember);
							}
						}
						
						if (function.Returns != null)
						{
							var returns = function.Returns;
							if (!String.IsNullOrEmpty(returns.Type))
							{
								returns.TypeUrl = ResolveTypeUrl(returns.Type, currentMember);
							}
							
							if (!String.IsNullOrEmpty(returns.Description))
							{
								returns.Description = ProcessString(returns.Description, currentMember);
							}
						}

						if (!string.IsNullOrEmpty(function.VariableArgumentsDescription))
						{
							Log.WriteLine(LogCategory.Debug, @"Processing variable arguments description text...");
							function.VariableArgumentsDescription = ProcessString(function.VariableArgumentsDescription, currentMember);
						}

						if (!string.IsNullOrEmpty(function.VariableArgumentsType))
						{
							function.VariableArgumentsTypeUrl = ResolveTypeUrl(function.VariableArgumentsType, currentMember);
						}
					}
					
					if (currentMember.Comment != null)
					{
						var comment = currentMember.Comment;
						
						if (!String.IsNullOrEmpty(comment.Summary))
						{
							comment.Summary = ProcessString(comment.Summary, currentMember);
						}
						
						if (!String.IsNullOrEmpty(comment.Description))
						{
							comment.Description = ProcessString(comment.Description, currentMember);
						}
					}

					FireProgressEvent(100);

					// Depth first: a member is fully resolved before its children, and siblings
					// follow in Members order.
					foreach (var member in currentMember.Members)
					{
						processMember.Invoke(member);
					}
				};

				processMember.Invoke(Item);
				// Saves now so the index file exists for the GenerateHtml step, even though later
				// steps change the tree again.
				this.Save();
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Error resolving types: {0}", ex.Message);
				throw;
			}
		}
		
		[OperationStep]
		internal void ProcessInheritance()
		{
			try
			{
				// Inheritance is computed for classes and for objects that have members. Plain
				// values and empty objects are skipped.
				var types = Item.MembersRecursive.Where(m => m.ItemType == ItemType.Class || (m.ItemType == ItemType.Object && m.Members.Count != 0));
				var typeCount = types.Count();
				var currentStep = 0;

				Action<CodeItem, List<List<object>>> processMember = null;
				processMember = (type, threads) =>
				{
					// Each call extends the last thread in the list, the one most recently added
					// by the caller.
					var currentThread = threads[threads.Count - 1];
					var currentLevel = type;

					while (currentLevel != null && currentLevel.BaseTypes.Count != 0)
					{
						for (var index = currentLevel.BaseTypes.Count - 1; index >= 0; index--)
						{
							var baseTypeName = currentLevel.BaseTypes[index];
							var parent = ResolveType(baseTypeName, currentLevel, ItemType.Object | ItemType.Function | ItemType.Class | ItemType.Enumeration);
							
							// A base that resolves back to the current item ends the walk, which
							// stops a type listing itself as its own base from looping forever.
							if (parent == currentLevel)
							{
								currentLevel = null;
								break;
							}

							List<object> thread;
							// Bases after the first branch off with their own thread via Duplicate
							// and are walked recursively. The first base continues the current
							// thread up the chain. For C : A, B with A and B both deriving from O,
							// this yields the threads [A, O] and [B, O].
							if (index > 0)
							{
								thread = currentThread.Duplicate<object>();
								threads.Add(thread);
							}
							else
							{
								thread = currentThread;
							}
							
							// An unresolved base is stored as its name string. With parent null,
							// the loop then ends and the chain stops at that name.
							thread.Add(parent != null ? (object)parent : baseTypeName);

							if (index > 0)
							{
								processMember.Invoke(parent, threads);
							}
							else
							{
								currentLevel = parent;
							}
						}
					}
				};

				foreach (var type in types)
				{
					FireProgressEvent(type.Name, 0, GetPercentDone(typeCount, ++currentStep));
					Log.WriteLine(LogCategory.Debug, @"Processing inheritance for {0}", type.FullName);
					type.Ancestors = new List<List<object>>();

					if (type.BaseTypes.Count != 0)
					{
						Log.WriteLine(LogCategory.Debug, @"Type {0} has {1} custom base types defined.", type.FullName, type.BaseTypes.Count);

						var threads = new List<List<object>>();
						// One fresh thread is appended per declared base type, and the walk from
						// the type runs once for each.
						for (int i = 0; i < type.BaseTypes.Count; i++)
						{
							threads.Add(new List<object>());
							processMember.Invoke(type, threads);
						}

						// The threads are folded by depth into ancestor levels. Level 0 holds the
						// direct bases and later levels the more distant ones.
						var maxLevels = threads.Max(t => t.Count);
						for (var currentDepth = 0; currentDepth < maxLevels; currentDepth++)
						{
							var anc = new List<object>();
							
							// At each depth, an item is skipped if it is already in this level or
							// in an earlier level of Ancestors.
							foreach (var thread in threads.Where(thread => thread.Count > currentDepth).Where(thread => !anc.Contains(thread[currentDepth])).Where(thread => !type.Ancestors.ContainsItem(thread[currentDepth])))
							{
								// Direct bases are always kept. A deeper item is kept only when
								// ContainsItemAfterIndex is false for it.
								if (currentDepth == 0 || !threads.ContainsItemAfterIndex(thread[currentDepth], currentDepth))
								{
									anc.Add(thread[currentDepth]);
								}
							}

							if (anc.Count != 0)
							{
								type.Ancestors.Add(anc);
							}
						}

						Log.WriteLine(LogCategory.Debug, @"Type {0} has {1} ancestor types.", type.FullName, type.Ancestors.Sum(a => a.Count));
					}
					else
					{
						Log.WriteLine(LogCategory.Debug, @"Type {0} doesn't have custom base types defined.", type.FullName);
					}

					FireProgressEvent(100);
				}
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Error processing inheritance: {0}", ex.Message);
				throw;
			}
		}

		[OperationStep]
		internal void ProcessInheritedMembers()
		{
			try
			{
				// Same type selection as ProcessInheritance, whose Ancestors this step reads.
				var types = Item.MembersRecursive.Where(m => m.ItemType == ItemType.Class || (m.ItemType == ItemType.Object && m.Members.Count != 0));
				var typeCount = types.Count();
				var currentStep = 0;

				foreach (var type in types)
				{
					FireProgressEvent(type.Name, 0, GetPercentDone(typeCount, ++currentStep));

					// a static function is skipped because it's probably a constructor
					if ((type is FunctionItem) && ((FunctionItem)type).IsStatic)
						continue;

					// start at the nearest ancestor and work outward, so the nearest definition of a
					// name is the one inherited
					var ancestors = type.Ancestors.Flatten<CodeItem>();
					foreach (var ancestor in ancestors)
					{
						// add new members first so they are available immediately for overriding
						var members = new List<CodeItem>();
						// Only prototype and instance members are inherited. Static members of
						// ancestors are not copied.
						members.AddRange(ancestor.MemberGroups[Visibility.Prototype].Values);
						members.AddRange(ancestor.MemberGroups[Visibility.Instance].Values);

						foreach (var member in members)
						{
							// see if member points to our blank object
							var target = type.GetMember(member.Name, Visibility.Instance) ?? type.GetMember(member.Name, Visibility.Prototype);
							// The type's own member of that name overrides the inherited one,
							// checking Instance before Prototype.
							if (target != null)
							{
								target.Overrides = member;
							}
							else if (type.InheritedMembers.ContainsKey(member.Name))
							{
								// A name already inherited from a nearer ancestor stays, and only
								// records that it overrides this farther one.
								type.InheritedMembers[member.Name].Overrides = member;
							}
							else
							{
								// A copy is stored, so setting Overrides on it later does not
								// touch the ancestor's own member.
								type.InheritedMembers.Add(member.Name, member.ShallowCopy());
							}
						}
					}

					FireProgressEvent(100);
				}
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Error processing inherited members: {0}", ex.Message);
				throw;
			}
		}

		[OperationStep]
		internal void GenerateHtml()
		{
			HtmlPageType pageType = HtmlPageType.All;
			if (!Info.OutputDocuments)
			{
				// XOR toggles the Document bit in All, so document pages are left out when
				// OutputDocuments is off.
				pageType ^= HtmlPageType.Document;
			}
			this.GenerateHtml(pageType);
		}

		[OperationStep]
		internal void RegenerateHtml()
		{
			var xml = new XmlDocument();
			// Loads the saved project XML instead of Item, so it works on a fresh instance once
			// project.xml exists.
			xml.Load(ProjectFilePath);
			this.GenerateHtml(xml, HtmlPageType.All);
		}

		#region GenerateHtml

		internal void GenerateHtml(HtmlPageType outputTypes)
		{
			var xml = new XmlDocument();
			xml.AppendChild(Item.ToXml(xml));
			this.GenerateHtml(xml, outputTypes);
		}

		internal void GenerateHtml(XmlDocument projectXml, HtmlPageType outputTypes)
		{
			try
			{
				var indexXml = new XmlDocument();
				// Loaded for every page set, so the index file from Save must exist even when only
				// object pages are built.
				indexXml.Load(ProjectIndexPath);

				var transformer = new TransformPackage(this);

				var projectNode = projectXml.DocumentElement;
				var documentNodes = projectXml.SelectNodes(@"/project/documents/document");
				var namespaceNodes = projectXml.SelectNodes(@"/project/members/namespaces/namespace");

				if (!Info.OutputPrivateMembers)
				{
					// The pattern matches members/group/member. Each private member is removed
					// from its group node, and a group left empty is removed from its members
					// node.
					var privateNodes = projectXml.SelectNodes("//members/*/*[@visibility = 'private']");
					for (int i = 0; i < privateNodes.Count; i++)
					{
						var n = privateNodes[i].ParentNode;
						var p = privateNodes[i].ParentNode.ParentNode;
						n.RemoveChild(privateNodes[i]);

						if (n.ChildNodes.Count == 0)
						{
							p.RemoveChild(n);
						}
					}
				}

				XmlNodeList objectNodes;
				// In single-page mode only direct namespace members get pages. Otherwise every
				// non-namespace member at any depth gets one, except virtual and inherited ones.
				if (Info.SinglePageMemberDetail)
				{
					objectNodes = projectXml.SelectNodes(@"/project/members/namespaces/namespace/members/*/*[not(@virtual)]");
				}
				else
				{
					objectNodes = projectXml.SelectNodes(@"//members/*/*[name() != 'namespace' and not(@virtual) and not(@inheritedFrom)]");
				}

				// The 4 counts the project, contents, index and default pages. Document pages are
				// not counted, and GetPercentDone caps any overshoot at 100.
				var total = namespaceNodes.Count + objectNodes.Count + 4;
				var done = 0;

				string outputPath, fileName;

				if ((outputTypes & HtmlPageType.Project) == HtmlPageType.Project)
				{
					outputPath = Info.GetProjectFileName(HtmlPageType.Project, true);
					fileName = Path.GetFileName(outputPath);
					this.FireProgressEvent(fileName, 0, GetPercentDone(total, done));
					transformer.Transform(transformer.XsltProject, projectXml, projectNode, outputPath);
					this.FireProgressEvent(fileName, 100, GetPercentDone(total, ++done));
				}

				// Passed only to the contents and object transforms. groupBy is the enum name in
				// lower case, singlePage is "true" or "false", and showPrivates is "1" or "0".
				var parameters = new Dictionary<string, object>
				{
					{ "groupBy", Info.GroupMembersBy.ToString().ToLower() },
					{ "singlePage", Info.SinglePageMemberDetail.ToString().ToLower() },
					{ "showPrivates", Info.ShowPrivateMembers ? "1" : "0" }
				};

				if ((outputTypes & HtmlPageType.Contents) == HtmlPageType.Contents)
				{
					outputPath = Info.GetProjectFileName(HtmlPageType.Contents, true);
					fileName = Path.GetFileName(outputPath);
					this.FireProgressEvent(fileName, 0, GetPercentDone(total, done));
					transformer.Transform(transformer.XsltContents, projectXml, projectXml, outputPath, parameters);
					this.FireProgressEvent(fileName, 100, GetPercentDone(total, ++done));
				}
			
				if ((outputTypes & HtmlPageType.Index) == HtmlPageType.Index)
				{
					outputPath = Info.GetProjectFileName(HtmlPageType.Index, true);
					fileName = Path.GetFileName(outputPath);
					this.FireProgressEvent(fileName, 0, GetPercentDone(total, done));
					// The index page is transformed from the index XML, not from the project tree.
					transformer.Transform(transformer.XsltIndex, indexXml, indexXml, outputPath);
					this.FireProgressEvent(fileName, 100, GetPercentDone(total, ++done));
				}

				if ((outputTypes & HtmlPageType.Default) == HtmlPageType.Default)
				{
					outputPath = Info.GetProjectFileName(HtmlPageType.Default, true);
					fileName = Path.GetFileName(outputPath);
					this.FireProgressEvent(fileName, 0, GetPercentDone(total, done));
					transformer.Transform(transformer.XsltDefault, projectXml, projectXml, outputPath);
					this.FireProgressEvent(fileName, 100, GetPercentDone(total, ++done));
				}

				if ((outputTypes & HtmlPageType.Namespace) == HtmlPageType.Namespace)
				{
					foreach (XmlElement namespaceNode in namespaceNodes)
					{
						outputPath = Info.ExpandOutputPath(namespaceNode.GetAttribute("url"));
						fileName = Path.GetFileName(outputPath);
						this.FireProgressEvent(fileName, 0, GetPercentDone(total, done));
						transformer.Transform(transformer.XsltNamespace, projectXml, namespaceNode, outputPath);
						this.FireProgressEvent(fileName, 100, GetPercentDone(total, ++done));
					}
				}

				if ((outputTypes & HtmlPageType.Document) == HtmlPageType.Document)
				{
					// Each document page goes to the path in its own url attribute, relative to
					// the output folder.
					foreach (XmlElement documentNode in documentNodes)
					{
						outputPath = Info.ExpandOutputPath(documentNode.GetAttribute("url"));
						fileName = Path.GetFileName(outputPath);
						this.FireProgressEvent(fileName, 0, GetPercentDone(total, done));
						transformer.Transform(transformer.XsltNamespace, projectXml, documentNode, outputPath);
						this.FireProgressEvent(fileName, 100, GetPercentDone(total, ++done));
					}
				}

				if ((outputTypes & HtmlPageType.Object) == HtmlPageType.Object)
				{
					foreach (XmlElement objectNode in objectNodes)
					{
						outputPath = Info.ExpandOutputPath(objectNode.GetAttribute("url"));
						fileName = Path.GetFileName(outputPath);
						this.FireProgressEvent(fileName, 0, GetPercentDone(total, done));
						transformer.Transform(transformer.XsltObject, projectXml, objectNode, outputPath, parameters);
						this.FireProgressEvent(fileName, 100, GetPercentDone(total, ++done));
					}
				}

				// Resources are copied after all pages, and only if every transform succeeded.
				transformer.CopyResources();
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Error generating html: {0}", ex.Message);
				throw;
			}
		}
		
		#endregion GenerateHtml

		#endregion Steps
		
		#region Helpers
		
		#region Processing

		internal string ProcessString(string value, CodeItem member)
		{
			// Shared by the three see forms. The inline and self-closing forms have no text group,
			// so the link text falls back to the type name.
			var seeEvaluator =
				new Func<Match, string>(
					m =>
						{
							var type = m.Groups["type"].Value;
							var text = m.Groups["text"].Value;

							if (text == string.Empty)
								text = type;

							if (!string.IsNullOrEmpty(type))
							{
								var url = ResolveTypeUrl(type, member);
								if (url != null)
									return Config.MakeLink(url, text);
							}

							// An unresolved reference becomes a <c> span, which the code-span pass
							// and ProcessMarkup then turn into <code>.
							return "<c>" + type + "</c>";
						});

			var codeSpanEvaluator =
				new Func<Match, string>(
					m =>
						{
							var prefix = m.Groups["prefix"].Value;
							var type = m.Groups["type"].Value;
							var suffix = m.Groups["suffix"].Value;

							if (!string.IsNullOrEmpty(type))
							{
								// A span naming one of the function's own arguments is shown as
								// emphasis instead of being resolved as a type.
								if (member is FunctionItem && ((FunctionItem)member).Arguments.ContainsKey(type))
								{
									return "<em>" + type + "</em>";
								}
								
								var url = ResolveTypeUrl(type, member);
								if (url != null)
									return Config.MakeLink(url, type);
							}

							return prefix + type + suffix;
						});

			// Order matters: see tags are replaced first, so their <c> fallbacks go through the
			// single-word code-span pass. For example, an unresolved {@see Foo.Bar} ends as
			// <code>Foo.Bar</code>.
			value = selfClosingSeeExpr.Replace(value, seeEvaluator.Invoke);
			value = pairedSeeExpr.Replace(value, seeEvaluator.Invoke);
			value = inlineSeeExpr.Replace(value, seeEvaluator.Invoke);
			value = codeSpanTypeExpr.Replace(value, codeSpanEvaluator.Invoke);

			// Any span still left, for example one with spaces such as <c>a b</c>, becomes <code>
			// here.
			return this.ProcessMarkup(value);
		}

		internal string ProcessMarkup(string value)
		{
			value = codeSpanExpr.Replace(
				value,
				m =>
				 {
					 // Group 1 is the named type group, the only capture group in codeSpanExpr.
					 var type = m.Groups[1].Value;
						return "<code>" + type + "</code>";
				 });

			return value;
		}

		#endregion Processing
		#region Types

		internal CodeItem ResolveType(string typeName)
		{
			if (String.IsNullOrEmpty(typeName))
				throw new ArgumentNullException("typeName");

			// With no context member, the search starts at the project root.
			return this.ResolveType(typeName, Item);
		}

		internal CodeItem ResolveType(string typeName, CodeItem member)
		{
			return this.ResolveType(typeName, member, ItemType.None);
		}

		internal CodeItem ResolveType(string typeName, CodeItem member, ItemType filter)
		{
			if (string.IsNullOrEmpty(typeName))
				throw new ArgumentNullException("typeName");

			if (member == null)
				throw new ArgumentNullException("member");

			var parent = member;
			CodeItem item = null;
			// Searches the member, then each ancestor up to the root, so the nearest enclosing
			// scope with a matching name wins.
			while (item == null && parent != null)
			{
				item = this.FindMember(typeName, parent);
				parent = parent.Parent;
			}

			if (item == null)
				item = this.FindMember(typeName);

			if (item == null)
				Log.WriteLine(LogCategory.Debug, @"Could not resolve type {0}", typeName);
				

			// A filter of None accepts any kind. Otherwise the item is dropped when it shares no
			// flag with the filter, so a found Function under an Object | Class filter gives null.
			if (item != null && filter != ItemType.None && (filter & item.ItemType) == ItemType.None)
			{
				item = null;
			}

			return item;
		}
		
		internal string ResolveTypeUrl(string typeName, CodeItem currentMember)
		{
			var type = this.ResolveType(typeName, currentMember);
			if (type != null)
			{
				Log.WriteLine(LogCategory.Debug, @"Resolved {0} to type {1}", typeName, type.Url);
				return type.Url;
			}
			
			// Only consulted when no project item matches, so project types take priority over
			// external ones with the same name.
			var externalTypes = this.Config.ExternalTypes.GetTypeUrl(typeName);
			if (externalTypes.Count != 0)
			{
				// When several external entries match, the URL under the first key returned is
				// used.
				var url = externalTypes[externalTypes.Keys.FirstOrDefault()];
				Log.WriteLine(LogCategory.Debug, @"Resolved {0} to external type {1}", typeName, url);
				return url;
			}

			Log.WriteLine(LogCategory.Debug, @"Could not resolve {0} to a type", typeName);
			return null;
		}

		internal CodeItem FindMember(string typeName)
		{
			if (String.IsNullOrEmpty(typeName))
				throw new ArgumentNullException("typeName");

			// Uses the namespace matching typeName, else "global". It returns null if neither
			// exists.
			var targetNamespace = Item.FindNamespace(typeName) ?? Item.FindNamespace("global");
			if (targetNamespace == null)
				return null;

			return this.FindMember(typeName, targetNamespace);
		}
		
		internal CodeItem FindMember(string typeName, CodeItem searchIn)
		{
			if (String.IsNullOrEmpty(typeName))
				throw new ArgumentNullException("typeName");

			if (searchIn == null)
				throw new ArgumentNullException("searchIn");
			
			// A direct child with the exact name is returned first, before any dotted-path walk.
			var typeCandidate = searchIn.GetMember(typeName);
			if (typeCandidate != null)
				return typeCandidate;

			typeCandidate = searchIn;
			// Removes the search scope's own name as a prefix. With ExpandedName "app.ui",
			// "app.ui.Button.Style" becomes "Button.Style". Without that prefix, the name is left
			// as it was.
			var norm = Regex.Replace(typeName, typeCandidate.ExpandedName + @"\.(.*)(?:(\..*)$)?", "$1");
			var memberNames = norm.Split('.');
			foreach (var name in memberNames)
			{
				// Walks one name segment per level. A missing segment ends the walk and null is
				// returned.
				typeCandidate = typeCandidate.GetMember(name);
				if (typeCandidate == null)
					break;
			}
			
			return typeCandidate;
		}
		
		#endregion Types

		#region Internal

		private void ProcessOperation(ProjectOperation operation)
		{
			// A second operation started during a run returns silently without raising events.
			if (Processing)
				return;

			try
			{
				Processing = true;
				// New args for each operation, so the Complete flag from an earlier run does not
				// carry over.
				progressArgs = new ProjectOperationProgressEventArgs(this.Info.Name, operation);
				var currentOperationSteps = operation.Steps.Keys.ToList();
				for (int i = 0; i < currentOperationSteps.Count; i++)
				{
					string step = currentOperationSteps[i];
					// Reports 0% at the start of each step and 100% when it returns, around
					// whatever finer progress the step fires itself.
					FireProgressEvent(i, 0, 0);
					Log.WriteLine(LogCategory.Info, "Processing step {0}: {1}.", i + 1, step);
					operation.Steps[step].Invoke();
					FireProgressEvent(i, 100, 100);
				}
				// Complete is raised only when every step has finished. A step that throws skips
				// it and the exception goes to the caller.
				FireProgressEvent(true);
			}
			finally
			{
				Processing = false;
			}
		}

		/// <summary>
		/// Also clears progressArgs. Any FireProgressEvent call before ProcessOperation sets it
		/// again would fail on the null reference.
		/// </summary>
		private void Reset()
		{
			Files = new List<string>();
			Item = new ProjectItem(Info);
			progressArgs = null;
		}

		/// <summary>
		/// Writes the full tree to project.xml and an index to index.xml. The index includes
		/// private members only when OutputPrivateMembers is set.
		/// </summary>
		private void Save()
		{
			var xml = new XmlDocument();
			xml.AppendChild(Item.ToXml(xml));
			xml.Save(ProjectFilePath);

			var indexXml = Item.GenerateIndex(Info.OutputPrivateMembers);
			indexXml.Save(ProjectIndexPath);
		}
		
		private IEnumerable<string> GetFiles(PathInfo pathInfo)
		{
			if (pathInfo == null)
				throw new ArgumentNullException("pathInfo");

			var resolvedPath = Info.ResolvePath(pathInfo.Path);
			var extensions = pathInfo.IncludeExtensions;
			// IncludeExtensions holds ';'-separated search patterns. Each is searched in all
			// subfolders, and the results are joined in pattern order.
			var files = extensions.Split(';').SelectMany(pattern => Directory.GetFiles(resolvedPath, pattern, SearchOption.AllDirectories));
			// IsValidFile then filters the matches, and the list is built now so the scan is not
			// run again later.
			return new List<string>(files.Where(pathInfo.IsValidFile));
		}

		private DocumentItem ParseFile(ProjectItem project, Parser parser, string filePath)
		{
			// Called for every file, because PrepareDestination runs only in the full operation
			// and the artifact folder may not exist yet.
			PrepareOutput();
			var document = parser.ParseFile(project, filePath);

			var xml = new XmlDocument();
			xml.AppendChild(document.ToXml(xml));
			// The artifact name uses only the file's base name, so two sources named util.js in
			// different folders write the same artifact, and the later one wins.
			var outputFile = Path.Combine(Info.ArtifactPath, Path.GetFileNameWithoutExtension(filePath) + ".xml");
			
			xml.Save(outputFile); // test/debug...

			return document;
		}

		private void PrepareOutput()
		{
			if (!Directory.Exists(Info.OutputPathFull))
			{
				Directory.CreateDirectory(Info.OutputPathFull);
			}
			
			if (!Directory.Exists(Info.ArtifactPath))
			{
				Directory.CreateDirectory(Info.ArtifactPath);
			}
		}

		#region Progress Reporting

		private int GetPercentDone(int total, int index)
		{
			// Maps index to a percentage of total. With total 200 and index 50, p is 2 and the
			// result is 25. An index of 250 is first capped to 200, giving 100.
			float p = (total / 100f);

			// a safeguard for incorrect counters or racing conditions
			index = index > total ? total : index;

			return Convert.ToInt32(Math.Round(index / p));
		}

		private void FireProgressEvent(int fileDone)
		{
			// Keeps the object name and step percentage from the previous call.
			this.progressArgs.PercentDoneCurrentFile = fileDone;
			this.FireProgressEvent(false);
		}

		private void FireProgressEvent(string objectName, int fileDone, int stepDone)
		{
			this.progressArgs.ObjectName = objectName;
			this.progressArgs.PercentDoneCurrentFile = fileDone;
			this.progressArgs.PercentDoneOperationStep = stepDone;
			this.FireProgressEvent(false);
		}

		private void FireProgressEvent(int stepIndex, int fileDone, int stepDone)
		{
			this.progressArgs.StepIndex = stepIndex;
			this.progressArgs.PercentDoneCurrentFile = fileDone;
			this.progressArgs.PercentDoneOperationStep = stepDone;
			this.FireProgressEvent(false);
		}

		private void FireProgressEvent(bool complete)
		{
			// Complete is only ever set here, never cleared, for the rest of this args object's
			// life.
			if (complete)
				this.progressArgs.Complete = true;

			// Raised on the calling thread, so handlers run inside the step that reported
			// progress.
			if (ProcessProgress != null)
			{
				ProcessProgress(this, this.progressArgs);
			}
		}

		#endregion Progress Reporting

		#endregion Internal

		#endregion Helpers

		#region Fields

		/// <summary>
		/// Created per operation by ProcessOperation and set to null by Reset. All progress
		/// overloads write into this single instance.
		/// </summary>
		private ProjectOperationProgressEventArgs progressArgs;

		#endregion
	}
}
