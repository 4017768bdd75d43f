using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Schema;

namespace EcmaDoc.Core.Configuration
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Windows.Forms.Design;
	using System.Xml;

	/// <summary>
	/// Represents the configuration settings for a single EcmaDoc data generation project.
	/// </summary>
	[DefaultProperty("Name")]
	public class ProjectInfo
	{
		/// <summary>
		/// Represents the relative path to the base ECMAScript definitions file.
		/// </summary>
		private const string BaseEcma3 = "$Resources/Base/JavaScript.js";

		/// <summary>
		/// Represents the relative path to the EcmaDoc project configuration schema.
		/// </summary>
		private const string SchemaPath = @"Resources\Schemas\Project.xsd";

		/// <summary>
		/// Initializes a new instance of the ProjectInfo class.
		/// </summary>
		public ProjectInfo()
		{
			// These defaults only survive for a project that is never parsed; Parse overwrites
			// every one of them except the ones it guards with an empty check.
			this.Name = "New project";
			this.Theme = "default";
			this.FileExtension = ".html";
			this.Locations = new List<PathInfo>();
			// The base definitions file is seeded here so a new project parses against it; Parse
			// replaces this list with the saved file entries. ResolvePath expands $Resources.
			this.Files = new List<string>(new[] { BaseEcma3 });
			this.Config = ParserConfig.Global;
			this.OutputPath = "apidocs";
		}

		/// <summary>
		/// Initializes a new instance of the ProjectInfo class.
		/// </summary>
		/// <param name="configPath">The absolute or relative path to the project configuration file.</param>
		public ProjectInfo(string configPath)
			: this()
		{
			// A null or empty path is rejected before SourcePath is set, so the relative-path
			// helpers never see a half-initialized project.
			if (string.IsNullOrEmpty(configPath))
				throw new ArgumentNullException("configPath");

			this.SourcePath = configPath;

			XmlDocument configDoc = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while loading.
			configDoc.XmlResolver = null;
			configDoc.Load(configPath);

			this.Parse(configDoc);
		}

		/// <summary>
		/// Initializes a new instance of the ProjectInfo class.
		/// </summary>
		/// <param name="configDoc">The project configuration document.</param>
		public ProjectInfo(XmlDocument configDoc)
			: this()
		{
			if (configDoc == null)
				throw new ArgumentNullException("configDoc");

			// This overload never sets SourcePath, so ExpandPath and ShrinkPath return paths
			// unchanged and Save() without a path does nothing.
			this.Parse(configDoc);
		}

		/// <summary>
		/// Gets or sets the friendly name of the project.
		/// </summary>
		[Category("General")]
		[DisplayName("Name")]
		[DefaultValue("New Project")]
		[Description("The name of this project.")]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the theme to use for the project.
		/// </summary>
		[DisplayName("Theme")]
		[Category("General")]
		[DefaultValue("default")]
		[Description("The theme of the documentation that will be generated.")]
		[Editor(typeof(OutputThemeEditor), typeof(UITypeEditor))]
		[Browsable(true)]
		public string Theme { get; set; }

		/// <summary>
		/// Gets or sets whether objects can inherit more than one base type.
		/// </summary>
		[Browsable(true)]
		[DisplayName("Use multiple inheritance")]
		[Description("If true, object can have more than one base type.")]
		[DefaultValue(false)]
		[Category("General")]
		public bool UseMultipleInheritance { get; set; }

		/// <summary>
		/// Gets or sets the output path documentation should be generated in.
		/// </summary>
		[Description("The directory to generate the documentation in.")]
		[Category("Output")]
		[Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
		[Browsable(true)]
		[DisplayName("Output path")]
		public string OutputPath { get; set; }

		/// <summary>
		/// Gets or sets the file extension of output files that will be generated.
		/// </summary>
		[Description("The file extension of files that will be generated.")]
		[Browsable(true)]
		[Category("Output")]
		[DisplayName("File extension")]
		[DefaultValue(".html")]
		public string FileExtension { get; set; }

		/// <summary>
		/// Gets or sets whether documents will be visible in the generated documentation.
		/// </summary>
		[Browsable(true)]
		[DefaultValue(true)]
		[Description("If true, source documents will appear in the generated output.")]
		[Category("Output")]
		[DisplayName("Output documents")]
		public bool OutputDocuments { get; set; }

		/// <summary>
		/// Gets or sets whether class members will appear on their own page.
		/// </summary>
		[DisplayName("Output members on one page")]
		[DefaultValue(true)]
		[Description("If true, class members will appear on the same page as the class itself.")]
		[Browsable(true)]
		[Category("Output")]
		public bool SinglePageMemberDetail { get; set; }

		/// <summary>
		/// Gets or sets whether private members will appear in output.
		/// </summary>
		[Category("Output")]
		[Description("If false, private members will not appear in the output.")]
		[DefaultValue(true)]
		[Browsable(true)]
		[DisplayName("Output private members")]
		public bool OutputPrivateMembers { get; set; }

		/// <summary>
		/// Gets or sets whether private members will default to visible in output.
		/// </summary>
		[Browsable(true)]
		[DisplayName("Show private members")]
		[Category("Output")]
		[DefaultValue(true)]
		[Description("If false, private members will by default not be visible in the generated pages. " +
			"They can still be toggled from the page UI. This property has no effect if " +
			"'Output private members' is false.")]
		public bool ShowPrivateMembers { get; set; }

		/// <summary>
		/// Gets or sets what the grouping of objects should be in the generated output.
		/// </summary>
		[Browsable(true)]
		[DisplayName("Group members by")]
		[Description("Controls how the members are grouped in the table of contents document.")]
		[Category("Output")]
		[DefaultValue(GroupMembersBy.None)]
		public GroupMembersBy GroupMembersBy { get; set; }

		/// <summary>
		/// Gets the ECMAScript files to parse.
		/// </summary>
		[Browsable(false)]
		public List<string> Files { get; private set; }

		/// <summary>
		/// Gets the location to locate ECMAScript files to parse.
		/// </summary>
		[Browsable(false)]
		public List<PathInfo> Locations { get; private set; }

		/// <summary>
		/// Gets the path to the project configuration file.
		/// </summary>
		[Browsable(false)]
		public string SourcePath { get; private set; }

		/// <summary>
		/// Gets the configuration settings for the ECMAScript parser.
		/// </summary>
		[Browsable(false)]
		internal ParserConfig Config { get; private set; }

		/// <summary>
		/// Gets the path where ECMAScript parsing artifacts will be stored.
		/// </summary>
		[Browsable(false)]
		internal string ArtifactPath
		{
			// Artifacts always sit under the expanded output folder, so moving OutputPath moves
			// them too.
			get { return Path.Combine(this.OutputPathFull, "artifacts"); }
		}

		/// <summary>
		/// Gets the expanded output path for the source project.
		/// </summary>
		[Browsable(false)]
		internal string OutputPathFull
		{
			get { return this.ExpandPath(this.OutputPath); }
		}

		/// <summary>
		/// Gets the base path for files in the configuration. All path's are relative to the source project file.
		/// </summary>
		private string BasePath
		{
			// Throws if SourcePath is null; callers check SourcePath first.
			get { return Path.GetDirectoryName(this.SourcePath); }
		}

		/// <summary>
		/// Gets or sets the raw configuration XML that was loaded from a source file.
		/// </summary>
		[Browsable(false)]
		private XmlNode ConfigNode { get; set; }

		/// <summary>
		/// Gets the name of the given page type.
		/// </summary>
		/// <param name="pageType">The specific page type to get.</param>
		/// <param name="expand">If true the path will be expanded.</param>
		/// <returns>The file name.</returns>
		public string GetProjectFileName(HtmlPageType pageType, bool expand)
		{
			string output = null;

			// Only these four page types have fixed names; any other value, including flag
			// combinations, yields null.
			switch (pageType)
			{
				case HtmlPageType.Contents: output = ("contents" + this.FileExtension); break;
				case HtmlPageType.Default: output = ("index" + this.FileExtension); break;
				case HtmlPageType.Index: output = ("memberindex" + this.FileExtension); break;
				case HtmlPageType.Project: output = ("project" + this.FileExtension); break;
			}

			if (output != null)
			{
				// Expansion is skipped for null so callers get null back, not an exception from
				// Path.Combine.
				if (expand)
					return this.ExpandOutputPath(output);
			}

			return output;
		}

		/// <summary>
		/// Adds the specified path to the list of files in this configuration.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <returns>Returns true if the file was added; otherwise, false.</returns>
		public bool AddFile(string path)
		{
			bool found = false;

			// The raw path is checked first so an already stored relative path is found without
			// shrinking; the shrunk form is checked too so an absolute path for a stored relative
			// file is not added twice. The comparison is case-sensitive.
			if (this.Files.Contains(path) == false)
			{
				string shrinked = this.ShrinkPath(path);

				if (this.Files.Contains(shrinked) == false)
				{
					this.Files.Add(shrinked);

					found = true;
				}
			}

			return found;
		}

		/// <summary>
		/// Adds the specified path to the list of locations in this configuration.
		/// </summary>
		/// <param name="path">The directory path.</param>
		/// <returns>Returns true if the file was added; otherwise, false.</returns>
		public bool AddLocation(string path)
		{
			bool found = false;

			// The list holds PathInfo objects, so these string lookups depend on how PathInfo
			// compares against a string.
			if (this.Locations.Contains(path) == false)
			{
				string shrinked = this.ShrinkPath(path);

				if (this.Locations.Contains(shrinked) == false)
				{
					this.Locations.Add(new PathInfo(shrinked));
					found = true;
				}
			}

			return found;
		}

		/// <summary>
		/// Resolves the specified path to a valid system path.
		/// </summary>
		/// <param name="path">The path to resolve.</param>
		/// <returns>The expanded and resolved path.</returns>
		public string ResolvePath(string path)
		{
			if (string.IsNullOrEmpty(path))
				throw new ArgumentNullException("path");

			// A case-insensitive "$resources" prefix selects the application's Resources folder,
			// for example "$Resources/Base/x.js" becomes "<app>\Resources\Base\x.js".
			if (path.ToLower().IndexOf("$resources") == 0)
			{
				string resources = GetResourcePath();
				// The remainder keeps its case, which case-sensitive file systems need.
				string partial = path.Substring("$resources".Length);

				// One leading separator is dropped because Path.Combine would treat a rooted
				// second argument as replacing the first.
				if (partial.IndexOfAny(new[] { '/', '\\' }) == 0)
					partial = partial.Substring(1);

				path = new DirectoryInfo(Path.Combine(resources, partial)).FullName;
			}
			else
				path = this.ExpandPath(path);

			return path;
		}

		/// <summary>
		/// Saves the current project configuration to the last-source located.
		/// </summary>
		public void Save()
		{
			if (this.SourcePath != null)
				this.Save(this.SourcePath);
		}

		/// <summary>
		/// Saves the current project configuration to the specified path.
		/// </summary>
		/// <param name="path">The path to save the configuration to.</param>
		public void Save(string path)
		{
			if (string.IsNullOrEmpty(path))
				throw new ArgumentNullException("path");

			// SourcePath is set before shrinking so relative paths are computed against the new
			// file's folder.
			this.SourcePath = path;
			this.ShrinkPaths();

			XmlDocument doc = this.ToXml();

			doc.Save(this.SourcePath);

			// Reparsing validates what was just written against the schema and reloads state from
			// it, so the in-memory object matches the saved file.
			this.Parse(doc);
		}

		/// <summary>
		/// Expands the given path to be within the output directory of the project.
		/// </summary>
		/// <param name="path">The path to expand to absolute.</param>
		/// <returns>The expanded path.</returns>
		public string ExpandOutputPath(string path)
		{
			// Relative output names resolve under the expanded output folder; "..\" segments are
			// normalized by FileInfo.
			return new FileInfo(Path.Combine(this.OutputPathFull, path)).FullName;
		}

		/// <summary>
		/// Expands the specified path to an absolute path if the path is relative.
		/// </summary>
		/// <param name="path">The path to expand.</param>
		/// <returns>The expanded path.</returns>
		public string ExpandPath(string path)
		{
			if (string.IsNullOrEmpty(path))
				throw new ArgumentNullException("path");

			// Without a source file there is no base folder, so relative paths are returned
			// unchanged.
			if (string.IsNullOrEmpty(this.SourcePath))
				return path;

			if (Path.IsPathRooted(path))
				return path;

			path = new FileInfo(Path.Combine(this.BasePath, path)).FullName;

			return path;
		}

		/// <summary>
		/// Shrinks the given path to a relative path for existing child paths; otherwise, leaves the specified path unchanged.
		/// </summary>
		/// <param name="path">The path to relative.</param>
		/// <returns>The relative path.</returns>
		public string ShrinkPath(string path)
		{
			if (string.IsNullOrEmpty(path))
				throw new ArgumentNullException("path");

			if (string.IsNullOrEmpty(this.SourcePath))
				return path;

			if (Path.IsPathRooted(path) == false)
				return path;

			// Paths on another drive cannot be made relative, so they stay absolute.
			if (Path.GetPathRoot(path).ToLower() != Path.GetPathRoot(this.BasePath).ToLower())
				return path;

			// Stored paths use forward slashes, for example "C:\proj\js\a.js" against "C:\proj"
			// becomes "js/a.js".
			path = GetRelativePath(path, this.BasePath).Replace('\\', '/');

			return path;
		}
		
		/// <summary>
		/// Returns the relative path from one path to another.
		/// </summary>
		/// <param name="absolutePath">The absolute path.</param>
		/// <param name="relativeTo">The path to make the output relative to.</param>
		private static string GetRelativePath(string absolutePath, string relativeTo)
		{
			if (string.IsNullOrEmpty(absolutePath))
				throw new ArgumentNullException("absolutePath");

			if (string.IsNullOrEmpty(relativeTo))
				throw new ArgumentNullException("relativeTo");

			string[] absoluteDirectories = relativeTo.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			string[] relativeDirectories = absolutePath.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

			// Get the shortest of the two paths.
			int length = (absoluteDirectories.Length < relativeDirectories.Length) ? absoluteDirectories.Length : relativeDirectories.Length;

			// Use to determine where in the loop we exited.
			int lastCommonRoot = -1;

			// Find common root
			for (int i = 0; i < length; i++)
			{
				// Segments compare case-insensitively, matching Windows path rules.
				if (absoluteDirectories[i].ToLower() != relativeDirectories[i].ToLower())
					break;

				lastCommonRoot = i;
			}

			// If we didn't find a common prefix then return the absolute path
			if (lastCommonRoot == -1)
				return absolutePath;

			// Build up the relative path.
			StringBuilder relativePath = new StringBuilder();

			// Add on the ..
			for (int i = lastCommonRoot + 1; i < absoluteDirectories.Length; i++)
			{
				// Empty segments, such as from a trailing separator, add no "..", so "C:\proj\"
				// and "C:\proj" give the same result.
				if (absoluteDirectories[i].Length > 0)
					relativePath.Append(@"..\");
			}

			// Add on the folders.
			for (int i = lastCommonRoot + 1; i < relativeDirectories.Length - 1; i++)
				relativePath.Append(relativeDirectories[i] + @"\");

			// The last segment is appended without a separator so the result names the file
			// itself.
			relativePath.Append(relativeDirectories[relativeDirectories.Length - 1]);

			return relativePath.ToString();
		}

		/// <summary>
		/// Gets the path to the folder containing built-in resources for EcmaDoc.
		/// </summary>
		/// <returns>A valid directory path.</returns>
		private static string GetResourcePath()
		{
			// Location is the loaded assembly's file path, so resources resolve next to the
			// binary, not the working directory.
			string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			path = new DirectoryInfo(Path.Combine(path, "Resources")).FullName;

			return path;
		}

		/// <summary>
		/// Shrinks all paths in this configuration.
		/// </summary>
		private void ShrinkPaths()
		{
			// Both lists are rewritten in place, so the in-memory paths change even if the save
			// later fails.
			for (int i = 0; i < this.Files.Count; i++)
				this.Files[i] = this.ShrinkPath(this.Files[i]);
			for (int i = 0; i < this.Locations.Count; i++)
				this.Locations[i].Path = this.ShrinkPath(this.Locations[i].Path);
		}

		/// <summary>
		/// Parses the given XML document as a project configuration.
		/// </summary>
		/// <param name="source">The XML document to parse.</param>
		private void Parse(XmlDocument source)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			// Validation runs before any element is read, so the lookups below can assume the
			// schema's required elements.
			source.Schemas.Add("http://www.peltetor.com/tools/ecmadoc", Utilities.ExpandPath(SchemaPath));
			source.Validate(delegate(object sender, ValidationEventArgs e) {
				// Only events carrying an exception abort the parse; other events are ignored.
				if (e.Exception != null)
					throw new XmlSchemaValidationException(string.Format("Project schema validation {0}: {1}", e.Severity, e.Message), e.Exception);
			});

			XmlNamespaceManager nsManager = ParserConfig.NamespaceManager;

			// Get and verify the core XML elements.

			XmlElement projectEl = source.SelectSingleNode("c:project", nsManager) as XmlElement;

			if (projectEl == null)
				throw new ConfigurationException("The project configuration doesn't contain the required project node");

			XmlElement sourcesEl = projectEl.SelectSingleNode("c:sources", nsManager) as XmlElement;
			XmlElement outputEl = projectEl.SelectSingleNode("c:output", nsManager) as XmlElement;
			XmlElement optionsEl = projectEl.SelectSingleNode("c:options", nsManager) as XmlElement;
			XmlElement parserEl = projectEl.SelectSingleNode("c:parser", nsManager) as XmlElement;

			// Get specific child nodes.
			XmlNodeList fileEls = sourcesEl.SelectNodes("c:file", nsManager);
			XmlNodeList pathEls = sourcesEl.SelectNodes("c:folder", nsManager);

			// Set the configuration values.
			this.Name = projectEl.GetAttribute("name");

			this.OutputPath = outputEl.GetAttribute("path");

			// Reset before reading optional attributes so a reparse does not keep values from the
			// previous load.
			this.GroupMembersBy = GroupMembersBy.None;
			this.SinglePageMemberDetail = true;

			this.Config = ParserConfig.Create(parserEl);
			this.ConfigNode = parserEl;

			// Parsing ignores case because ToXml writes the enum name in lowercase, for example
			// "type".
			if (!string.IsNullOrEmpty(outputEl.GetAttribute("groupBy")))
				this.GroupMembersBy = (GroupMembersBy) Enum.Parse(typeof (GroupMembersBy), outputEl.GetAttribute("groupBy"), true);
			if (!string.IsNullOrEmpty(outputEl.GetAttribute("fileExtension")))
				this.FileExtension = outputEl.GetAttribute("fileExtension");

			// Only the exact string "true" counts; a missing attribute, "True" or "1" reads as
			// false.
			this.UseMultipleInheritance = optionsEl.GetAttribute("useMultipleInheritance") == "true";
			this.OutputPrivateMembers = optionsEl.GetAttribute("documentPrivateMembers") == "true";
			this.OutputDocuments = optionsEl.GetAttribute("outputDocuments") == "true";
			this.ShowPrivateMembers = optionsEl.GetAttribute("showPrivateMembers") == "true";
			this.SinglePageMemberDetail = optionsEl.GetAttribute("outputMembersOnSinglePage") == "true";
				
			// Throws if the theme element is absent; the schema check above is relied on to
			// require it.
			this.Theme = outputEl.SelectSingleNode("c:theme", nsManager).InnerText;

			// New lists replace the old ones, so references held by callers no longer track this
			// project.
			this.Locations = new List<PathInfo>();
			this.Files = new List<string>();

			// Read paths.
			foreach (XmlElement el in pathEls)
				this.Locations.Add(new PathInfo(el));

			// Read specific files.
			foreach (XmlElement el in fileEls)
				this.Files.Add(el.InnerText);
		}

		/// <summary>
		/// Converts the ProjectInfo data to an XML format.
		/// </summary>
		/// <returns>An XML representation of the ProjectInfo.</returns>
		private XmlDocument ToXml()
		{
			XmlDocument xml = new XmlDocument();
			// The XML declaration is written as a processing instruction so the saved file
			// declares UTF-8.
			xml.AppendChild(xml.CreateProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\""));

			XmlElement projectEl = (XmlElement) xml.AppendChild(xml.CreateElement("project", "http://www.peltetor.com/tools/ecmadoc"));

			XmlElement outputEl = (XmlElement) projectEl.AppendChild(xml.CreateElement("output", "http://www.peltetor.com/tools/ecmadoc"));
			XmlElement sourcesEl = (XmlElement) projectEl.AppendChild(xml.CreateElement("sources", "http://www.peltetor.com/tools/ecmadoc"));
			XmlElement optionsEl = (XmlElement) projectEl.AppendChild(xml.CreateElement("options", "http://www.peltetor.com/tools/ecmadoc"));

			XmlElement themeEl = (XmlElement) outputEl.AppendChild(xml.CreateElement("theme", "http://www.peltetor.com/tools/ecmadoc"));
			
			projectEl.SetAttribute("name", this.Name);

			outputEl.SetAttribute("path", this.OutputPath);
			outputEl.SetAttribute("fileExtension", this.FileExtension);
			// Written lowercase; Parse reads it back case-insensitively.
			outputEl.SetAttribute("groupBy", this.GroupMembersBy.ToString().ToLower());

			themeEl.InnerText = this.Theme;

			optionsEl.SetAttribute("useMultipleInheritance", this.UseMultipleInheritance ? "true" : "false");
			optionsEl.SetAttribute("outputMembersOnSinglePage", this.SinglePageMemberDetail ? "true" : "false");
			optionsEl.SetAttribute("outputDocuments", this.OutputDocuments ? "true" : "false");
			optionsEl.SetAttribute("documentPrivateMembers", this.OutputPrivateMembers ? "true" : "false");
			optionsEl.SetAttribute("showPrivateMembers", this.ShowPrivateMembers ? "true" : "false");

			foreach (PathInfo path in this.Locations)
			{
				XmlElement el = xml.CreateElement("folder", "http://www.peltetor.com/tools/ecmadoc");
				el.InnerText = path.Path;

				if (!string.IsNullOrEmpty(path.Extensions))
					el.SetAttribute("extensions", path.Extensions);
				if (!string.IsNullOrEmpty(path.Excludes))
					el.SetAttribute("exclude", path.Excludes);

				sourcesEl.AppendChild(el);
			}
			
			foreach (string file in this.Files)
			{
				XmlElement el = xml.CreateElement("file", "http://www.peltetor.com/tools/ecmadoc");
				el.InnerText = file;
				
				sourcesEl.AppendChild(el);
			}

			// The parser section is copied back unchanged because it is not modeled by these
			// properties and would otherwise be lost on save.
			if (this.ConfigNode != null)
				projectEl.AppendChild(xml.ImportNode(this.ConfigNode, true));

			return xml;
		}

		/// <summary>
		/// Provides an editor for choosing the output theme for a project.
		/// </summary>
		private class OutputThemeEditor : UITypeEditor
		{
			/// <summary>
			/// Override.
			/// </summary>
			/// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that can be used to gain additional context information.</param>
			/// <returns>A value indicating the editor style of this editor.</returns>
			public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
			{
				// Only the drop-down style is declared here; this class supplies no theme list.
				return UITypeEditorEditStyle.DropDown;
			}
		}
	}
}
