/*
 * Checks ProjectInfo: adding files and locations, saving and reloading a project file, default
 * values, and turning paths into absolute, relative or resource paths. It also runs whole projects
 * built through ProjectInfo and checks the pages and model they produce, including the base
 * JavaScript definitions that every project parses.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using EcmaDoc.Core;
using EcmaDoc.Core.Configuration;
using Xunit;

namespace EcmaDoc.Tests
{
	public class ProjectInfoTests
	{
		[Fact]
		public void SavedProjectIsReadBackAndProcessed()
		{
			// The example's util.js stands apart from the folder that is added as a location.
			var example = TestProject.Example();
			// util.js is moved out of src, so it is reached only as a single file and not through
			// the src location.
			var util = Path.Combine(example.Folder, "extra", "util.js");
			Directory.CreateDirectory(Path.GetDirectoryName(util));
			File.Move(Path.Combine(example.Folder, "src", "util.js"), util);
			var src = Path.Combine(example.Folder, "src");

			var info = new ProjectInfo();
			info.Name = "Saved";
			info.OutputDocuments = true;
			info.GroupMembersBy = GroupMembersBy.Type;
			Assert.True(info.AddFile(util));
			// Adding the same file or location a second time returns false and adds nothing.
			Assert.False(info.AddFile(util));
			Assert.True(info.AddLocation(src));
			Assert.False(info.AddLocation(src));
			var projectFile = Path.Combine(example.Folder, "saved", "saved.xml");
			Directory.CreateDirectory(Path.GetDirectoryName(projectFile));
			info.Save(projectFile);

			var loaded = new ProjectInfo(projectFile);
			Assert.Equal("Saved", loaded.Name);
			Assert.True(loaded.OutputDocuments);
			Assert.False(loaded.SinglePageMemberDetail);
			Assert.Equal(GroupMembersBy.Type, loaded.GroupMembersBy);
			Assert.Equal("default", loaded.Theme);
			// Saved paths are relative to the project file's folder, which here is saved/. The
			// base definitions file is listed first as a $Resources path.
			Assert.Equal(new[] { "$Resources/Base/JavaScript.js", "../extra/util.js" }, loaded.Files);
			Assert.Equal("../src", loaded.Locations.Single().Path);
			Assert.Equal("js", loaded.Locations.Single().Extensions);

			// A document read without the optional fileExtension keeps the default one.
			var document = new XmlDocument();
			// Removing the fileExtension attribute still gives index.html, so ".html" is the
			// default.
			document.LoadXml(File.ReadAllText(projectFile).Replace(" fileExtension=\".html\"", string.Empty));
			Assert.Equal("index.html", new ProjectInfo(document).GetProjectFileName(HtmlPageType.Default, false));

			Project.Create(projectFile).ExecuteOperation("Process project");

			var output = Path.Combine(example.Folder, "saved", "apidocs");
			Assert.Contains("totalArea", File.ReadAllText(Path.Combine(output, "N.global.html")));
			// Array and the inherited toString come from the base definitions. Because
			// SinglePageMemberDetail is false, Circle's members go to the _pu page.
			Assert.Contains(">Array<", File.ReadAllText(Path.Combine(output, "N.global.html")));
			Assert.Contains("toString", File.ReadAllText(Path.Combine(output, "shapes.Circle_pu.html")));
			Assert.True(File.Exists(Path.Combine(output, "JavaScript.js.html")));
		}

		[Fact]
		public void NewProjectParsesTheBaseDefinitionsIntoApidocs()
		{
			// The current directory belongs to the whole process, so it is restored in finally
			// even when an assertion fails.
			var previous = Environment.CurrentDirectory;
			Environment.CurrentDirectory = TestProject.NewFolder();
			try
			{
				// A project created without a file writes its model to apidocs under the current
				// directory.
				Project.Create().ExecuteOperation("Process object model");

				var xml = new XmlDocument();
				xml.Load(Path.Combine("apidocs", "project.xml"));
				var global = "/project/members/namespaces/namespace[@name='global']/members/";
				foreach (var name in new[] { "Object", "Function", "Array", "String", "Number", "Boolean", "Date", "RegExp", "Error" })
				{
					Assert.NotNull(xml.SelectSingleNode(global + "classes/class[@name='" + name + "']/documentation/summary"));
				}
				Assert.NotNull(xml.SelectSingleNode(global + "objects/object[@name='Math']/members/methods/method[@name='sqrt']"));
				Assert.Equal("Object", xml.SelectSingleNode(global + "classes/class[@name='Array']/members/methods/method[@name='toString']/@inheritedFrom").Value);
			}
			finally
			{
				Environment.CurrentDirectory = previous;
			}
		}

		[Fact]
		public void PathsAreExpandedShrunkAndResolvedAgainstTheProjectFile()
		{
			// A project that has never been saved has no folder to resolve against, so paths come
			// back unchanged.
			var unsaved = new ProjectInfo();
			Assert.Equal("src/a.js", unsaved.ExpandPath("src/a.js"));
			Assert.Equal("/abs/a.js", unsaved.ShrinkPath("/abs/a.js"));

			var folder = TestProject.NewFolder();
			var info = new ProjectInfo();
			info.Save(Path.Combine(folder, "project.xml"));

			Assert.Equal(Path.Combine(folder, "src", "a.js"), info.ExpandPath("src/a.js"));
			Assert.Equal("/abs/a.js", info.ExpandPath("/abs/a.js"));
			Assert.Equal("src/a.js", info.ShrinkPath(Path.Combine(folder, "src", "a.js")));
			// A path outside the project folder shrinks to a relative path with "..". A path that
			// is already relative is left as it is.
			Assert.Equal("../other/a.js", info.ShrinkPath(Path.Combine(Path.GetDirectoryName(folder), "other", "a.js")));
			Assert.Equal("lib/a.js", info.ShrinkPath("lib/a.js"));
			Assert.Equal(Path.Combine(folder, "output", "index.html"), new ProjectInfo(Path.Combine(folder, "project.xml")) { OutputPath = "output" }.ExpandOutputPath("index.html"));

			// $Resources resolves under the program's base folder, and the name is matched
			// regardless of case.
			var resolved = info.ResolvePath("$Resources/Base/JavaScript.js");
			Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Base", "JavaScript.js"), resolved);
			Assert.True(File.Exists(resolved));
			Assert.Equal(resolved, info.ResolvePath("$resources/Base/JavaScript.js"));
			Assert.Equal(Path.Combine(folder, "src"), info.ResolvePath("src"));
		}
	}
}
