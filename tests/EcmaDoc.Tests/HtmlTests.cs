/*
 * Checks the HTML pages that whole runs write for the example project. Some tests run the built
 * program, others call named operations on a Project or on the example. Project options are
 * switched by editing the example's project file between runs. Checks are text searches in the
 * written pages. Most tests then follow every local link with AssertLinksLead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EcmaDoc.Core;
using Xunit;

namespace EcmaDoc.Tests
{
	public class HtmlTests
	{
		/// <summary>
		/// The existence check comes first, so a missing page fails with its name and not with a
		/// file-read exception.
		/// </summary>
		private static string Page(TestProject project, string fileName)
		{
			var path = Path.Combine(project.Output, fileName);
			Assert.True(File.Exists(path), "Missing page: " + fileName);
			return File.ReadAllText(path);
		}

		/// <summary>
		/// Every local link on every page leads to a page that exists, and to an element with the
		/// id that its '#' part names.
		/// </summary>
		private static void AssertLinksLead(TestProject project)
		{
			foreach (var file in Directory.GetFiles(project.Output, "*.html"))
			{
				// Captures the double-quoted value of each href or src attribute, for page links
				// as well as script and stylesheet references.
				foreach (Match link in Regex.Matches(File.ReadAllText(file), "(?:href|src)=\"([^\"]*)\""))
				{
					var href = link.Groups[1].Value;
					// Only absolute https links are skipped; every other value is taken as
					// relative to the output folder.
					if (href.StartsWith("https://"))
					{
						continue;
					}
					// For "shapes.Shape.html#area" the parts are "shapes.Shape.html" and "area":
					// the page must exist and its raw text must hold id="area".
					var parts = href.Split('#');
					var target = Path.Combine(project.Output, parts[0]);
					Assert.True(File.Exists(target), Path.GetFileName(file) + " links to a missing page: " + href);
					if (parts.Length > 1)
					{
						Assert.Contains("id=\"" + parts[1] + "\"", File.ReadAllText(target));
					}
				}
			}
		}

		[Fact]
		public void ProgramDocumentsTheExample()
		{
			var example = TestProject.Example();

			int exitCode;
			var output = ProgramTests.Run("\"" + example.ProjectFile + "\"", out exitCode);

			Assert.Equal(0, exitCode);
			// Lines are split at '\n' and trimmed before comparison, so a trailing '\r' on any
			// line does no harm.
			var steps = output.Split('\n').Where(line => line.StartsWith("Step ")).ToList();
			Assert.Equal(8, steps.Count);
			Assert.Equal("Step 1 of 8: Preparing destination directory...", steps[0].Trim());
			Assert.Equal("Step 8 of 8: Generating output...", steps[7].Trim());
			Assert.Equal("Done", output.Trim().Split('\n').Last().Trim());

			// Covers the model XML, an artifact, the HTML pages and the theme files that are
			// copied next to them.
			foreach (var file in new[] { "project.xml", "index.xml", "artifacts/util.xml", "index.html", "project.html", "memberindex.html", "N.global.html", "util.js.html", "style.css", "script.js" })
			{
				Assert.True(File.Exists(Path.Combine(example.Output, file)), "Missing: " + file);
			}
			Assert.Contains("<a href=\"shapes.Circle.html\">Circle</a>", Page(example, "contents.html"));
			Assert.Contains("<a href=\"N.shapes.html\">shapes</a>", Page(example, "project.html"));
			// The two pages are joined, so the Colors.red link may be on either one.
			Assert.Contains("<a href=\"shapes.Colors.html#red\">red</a>", Page(example, "N.shapes.html") + Page(example, "shapes.Colors.html"));
			Assert.Contains("<a href=\"shapes.Shape.html#area\">shapes.Shape.area</a>", Page(example, "memberindex.html"));

			var circle = Page(example, "shapes.Circle.html");
			Assert.Contains("<a href=\"shapes.Shape.html\">shapes.Shape</a>", circle);
			Assert.Contains("id=\"area\"", circle);
			Assert.Contains("Overrides <a href=\"shapes.Shape.html#area\">area</a>", circle);
			Assert.Contains("<a href=\"shapes.Shape.html#describe\">describe</a>", circle);
			Assert.Contains("(inherited from <a href=\"shapes.Shape.html\">Shape</a>)", circle);
			// A built-in type links to its external reference page, and not to a local page.
			Assert.Contains("radius : <a href=\"https://developer.mozilla.org/en-US/docs/Web/JavaScript/Reference/Global_Objects/Number\">Number</a>", circle);
			Assert.Contains("<a href=\"geometry.Point.html\">geometry.Point</a>", Page(example, "geometry.origin.html") + Page(example, "N.geometry.html"));
			AssertLinksLead(example);
		}

		[Fact]
		public void RegenerateOutputWritesThePagesFromProjectXml()
		{
			var example = TestProject.Example();
			// Only the .html files are deleted, so the XML written by the first run is still there
			// for the regeneration to read.
			example.Run("Process project");
			foreach (var page in Directory.GetFiles(example.Output, "*.html"))
			{
				File.Delete(page);
			}

			example.Run("Regenerate output");

			Assert.Contains("Circle", Page(example, "shapes.Circle.html"));
			Assert.Contains("shapes.js", Page(example, "shapes.js.html"));
			AssertLinksLead(example);
		}

		[Fact]
		public void RegenerateIndexWritesTheMemberIndexOnly()
		{
			var example = TestProject.Example();
			example.Run("Process project");
			File.Delete(Path.Combine(example.Output, "memberindex.html"));
			File.Delete(Path.Combine(example.Output, "contents.html"));

			// Both pages were deleted, but only the member index is expected back, which shows
			// this operation writes no contents page.
			example.Run("Regenerate index");

			Assert.Contains("totalArea", Page(example, "memberindex.html"));
			Assert.False(File.Exists(Path.Combine(example.Output, "contents.html")));
		}

		[Fact]
		public void RegenerateContentsWritesTheContentsOfTheCurrentModel()
		{
			var example = TestProject.Example();
			var project = Project.Create(example.ProjectFile);
			// The same Project instance builds the model and then writes the contents. The missing
			// index.html shows that neither operation writes the other pages.
			project.ExecuteOperation("Process object model");

			project.ExecuteOperation("Regenerate contents");

			Assert.Contains("<a href=\"geometry.Point.html\">Point</a>", Page(example, "contents.html"));
			Assert.False(File.Exists(Path.Combine(example.Output, "index.html")));
		}

		[Fact]
		public void UnknownOperationIsRefused()
		{
			var project = Project.Create(TestProject.Example().ProjectFile);

			// The message must quote the unknown operation name.
			var error = Assert.Throws<ArgumentException>(() => project.ExecuteOperation("Publish"));
			Assert.Contains("'Publish'", error.Message);
		}

		[Fact]
		public void ProgressNamesEachStepInOrder()
		{
			var project = Project.Create(TestProject.Example().ProjectFile);
			var steps = new List<string>();
			project.ProcessProgress += (sender, e) =>
			{
				var step = e.StepNumber + "/" + e.StepCount + " " + e.CurrentStepName;
				// The event can fire more than once during a step, so only a change of step is
				// recorded. The percentage is still checked on every event.
				if (steps.LastOrDefault() != step)
				{
					steps.Add(step);
				}
				Assert.InRange(e.PercentDoneOperationTotal, 0, 100);
			};

			project.ExecuteOperation("Process object model");

			Assert.Equal(new[]
			{
				"1/6 Discovering files...", "2/6 Parsing files...", "3/6 Merging the results together to create the final project...",
				"4/6 Resolving types...", "5/6 Processing inheritance...", "6/6 Processing inherited members..."
			}, steps);
		}

		[Fact]
		public void PageOptionsChooseWhichPagesAreWritten()
		{
			var example = TestProject.Example();
			// Edit swaps the first text for the second in the project file. Here documents are no
			// longer written, and each member gets its own page instead of a single member page.
			example.Edit("outputMembersOnSinglePage=\"true\" outputDocuments=\"true\"", "outputMembersOnSinglePage=\"false\" outputDocuments=\"false\"");

			example.Run("Process project");

			Assert.False(File.Exists(Path.Combine(example.Output, "shapes.js.html")));
			Assert.DoesNotContain("shapes.js", Page(example, "project.html"));
			Assert.Contains("<a href=\"shapes.Circle.area_pt.html\">area</a>", Page(example, "shapes.Circle_pu.html"));
			Assert.Contains("Pi times the square of the radius.", Page(example, "shapes.Circle.area_pt.html"));
			AssertLinksLead(example);
		}

		[Fact]
		public void PrivateMembersAreLeftOutOrStartHidden()
		{
			var example = TestProject.Example();
			example.Run("Process project");
			var circle = Page(example, "shapes.Circle.html");
			// By default private rows are written, but the body starts with hidePrivates and the
			// page offers togglePrivates.
			Assert.Contains("<tr class=\"private\">", circle);
			Assert.Contains("<body class=\"hidePrivates\">", circle);
			Assert.Contains("togglePrivates()", circle);

			example.Edit("showPrivateMembers=\"false\"", "showPrivateMembers=\"true\"");
			example.Run("Process project");
			circle = Page(example, "shapes.Circle.html");
			Assert.Contains("<tr class=\"private\">", circle);
			Assert.DoesNotContain("hidePrivates\"", circle);

			// With private members left undocumented, the @private method check appears neither on
			// the class page nor in the member index.
			example.Edit("documentPrivateMembers=\"true\"", "documentPrivateMembers=\"false\"");
			example.Run("Process project");
			Assert.DoesNotContain("check", Page(example, "shapes.Circle.html"));
			Assert.DoesNotContain("check", Page(example, "memberindex.html"));
		}

		[Fact]
		public void GroupByTypeGroupsTheContentsByKind()
		{
			var example = TestProject.Example();
			example.Run("Process project");
			Assert.Contains("<h3>classes</h3>", Page(example, "contents.html"));

			example.Edit("groupBy=\"type\"", "groupBy=\"none\"");
			example.Run("Process project");
			var contents = Page(example, "contents.html");
			Assert.DoesNotContain("<h3>", contents);
			// With no grouping, classes and objects are listed together by name: Circle (a class),
			// then Colors (an object), then Shape (a class).
			Assert.True(contents.IndexOf(">Circle<") < contents.IndexOf(">Colors<") && contents.IndexOf(">Colors<") < contents.IndexOf(">Shape<"));
		}
	}
}
