/*
 * Checks the XML model that processing writes: project.xml, its artifacts and index.xml. Each test
 * either reads the shared example or writes a small project from the given sources, then queries
 * the model with XPath. Doc builds the doc comments that these sources use. Single fails with the
 * XPath it could not match, so a failure names the missing piece.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace EcmaDoc.Tests
{
	public class ModelTests
	{
		private const string Mdn = "https://developer.mozilla.org/en-US/docs/Web/JavaScript/Reference/Global_Objects/";

		/// <summary>
		/// A doc comment with one line for each given line.
		/// </summary>
		internal static string Doc(params string[] lines)
		{
			return "/**\n" + string.Concat(lines.Select(line => " * " + line + "\n")) + " */\n";
		}

		private static XmlElement Single(XmlNode node, string xpath)
		{
			// The cast to XmlElement means a match on an attribute or text node counts as not
			// found.
			var found = node.SelectSingleNode(xpath) as XmlElement;
			Assert.True(found != null, "Not found: " + xpath);
			return found;
		}

		[Fact]
		public void ProcessObjectModelSavesTheExampleModel()
		{
			var example = TestProject.Example();
			var xml = example.Model();
			const string ns = "/project/members/namespaces/namespace";

			var circle = Single(xml, ns + "[@name='shapes']/members/classes/class[@name='Circle']");
			Assert.Equal("A circle.", Single(circle, "documentation/summary").InnerText);
			var radius = Single(circle, "arguments/argument[@name='radius']");
			Assert.Equal("Number", radius.GetAttribute("type"));
			Assert.Equal(Mdn + "Number", radius.GetAttribute("typeUrl"));
			Assert.Equal("The radius of the circle.", radius.GetAttribute("description"));
			Assert.Equal("instance", Single(circle, "members/properties/property[@name='radius']").GetAttribute("visibility"));
			Assert.Equal("resized", Single(circle, "members/events/event").GetAttribute("name"));

			// The derived class: its extends chain, its override and what it inherits.
			Assert.Equal("shapes.Shape.html", Single(circle, "extends/level/type[@name='Shape']").GetAttribute("url"));
			// The predicate skips any copy marked as inherited and takes the area that Circle
			// declares itself.
			var area = Single(circle, "members/methods/method[@name='area' and not(@inheritedFrom)]");
			Assert.Equal("prototype", area.GetAttribute("visibility"));
			Assert.Equal("shapes.Shape.html#area", area.GetAttribute("overridesUrl"));
			Assert.Equal("Number", Single(area, "returns").GetAttribute("type"));
			Assert.Equal("Shape", Single(circle, "members/methods/method[@name='describe']").GetAttribute("inheritedFrom"));
			Assert.Equal("Shape", Single(circle, "members/properties/property[@name='name']").GetAttribute("inheritedFrom"));

			var point = Single(xml, ns + "[@name='geometry']/members/classes/class[@name='Point']");
			// Argument names must come out in the order in which they are declared.
			Assert.Equal(new[] { "x", "y" }, point.SelectNodes("arguments/argument/@name").Cast<XmlNode>().Select(a => a.Value));
			// The variable's type resolves to a documented class, so its link goes to that class's
			// local page.
			Assert.Equal("geometry.Point.html", Single(xml, ns + "[@name='geometry']/members/variables/variable[@name='origin']").GetAttribute("typeUrl"));
			Assert.Equal("Points in the plane.", Single(xml, ns + "[@name='geometry']/documentation/summary").InnerText);

			var colors = Single(xml, ns + "[@name='shapes']/members/objects/object[@name='Colors']");
			Assert.Equal(new[] { "red", "green" }, colors.SelectNodes("members/properties/property/@name").Cast<XmlNode>().Select(a => a.Value));

			var total = Single(xml, ns + "[@name='global']/members/functions/function[@name='totalArea']");
			Assert.Equal(Mdn + "Number", Single(total, "returns").GetAttribute("typeUrl"));
			// A type name written in an argument's description becomes a link to that type's page.
			Assert.Contains("<a href=\"shapes.Shape.html\">shapes.Shape</a>", Single(total, "arguments/argument").GetAttribute("description"));
			Assert.Equal("String", Single(xml, ns + "[@name='global']/members/variables/variable[@name='VERSION']").GetAttribute("type"));

			Assert.True(File.Exists(Path.Combine(example.Output, "artifacts", "shapes.xml")));
			var index = example.Load("index.xml");
			// Each name is looked up by indexName, so qualified member names and the event name
			// must each have an index entry.
			foreach (var name in new[] { "shapes.Circle", "shapes.Circle.area", "shapes.Shape.describe", "geometry.Point", "shapes.Colors", "totalArea", "VERSION", "resized" })
			{
				Single(index, "/project/index/*[@indexName='" + name + "']");
			}
			// No index.html is written here, which shows that building the model writes only XML.
			Assert.False(File.Exists(Path.Combine(example.Output, "index.html")));
		}

		[Fact]
		public void ProgramRejectsAProjectFileThatTheSchemaRejects()
		{
			var folder = TestProject.NewFolder();
			var bad = Path.Combine(folder, "bad.xml");
			// The project has no sources path, so the schema check fails and the error text quotes
			// 'path'.
			File.WriteAllText(bad, "<project name=\"Bad\" xmlns=\"http://www.peltetor.com/tools/ecmadoc\"><output><theme>default</theme></output><sources /><options /></project>");

			int exitCode;
			var output = ProgramTests.Run("\"" + bad + "\"", out exitCode);

			Assert.Equal(1, exitCode);
			Assert.Contains("'path'", output);
		}

		[Fact]
		public void DocCommentGivesSummaryDescriptionAndTokens()
		{
			// The first line becomes the summary and the next becomes the description. The tags
			// give argument types, argument descriptions and the return type. @deprecated becomes
			// a property, and @unknown is dropped.
			var xml = TestProject.Write("a.js",
				"/**\n * Joins two values.\n * They are joined as strings.\n *\n * @param {Number} first The first value.\n" +
				" * @param second The second value.\n * @return {String} Both values.\n * @deprecated Use add.\n * @unknown ignored\n */\n" +
				"function join(first, second) {\n}\n").Model();

			var join = Single(xml, "//namespace[@name='global']/members/functions/function[@name='join']");
			Assert.Equal("Joins two values.", Single(join, "documentation/summary").InnerText);
			Assert.Equal("They are joined as strings.", Single(join, "documentation/description").InnerText);
			Assert.Equal("Number", Single(join, "arguments/argument[@name='first']").GetAttribute("type"));
			Assert.Equal("The second value.", Single(join, "arguments/argument[@name='second']").GetAttribute("description"));
			Assert.Equal("String", Single(join, "returns").GetAttribute("type"));
			Assert.Equal("Use add.", Single(join, "property[@name='deprecated']").InnerText);
			Assert.Null(join.SelectSingleNode("property[@name='unknown']"));
		}

		[Fact]
		public void InheritedMembersFollowTheWholeChain()
		{
			// Builds a three-level chain, Animal to Cat to Lion. Cat overrides sleep, and Lion
			// adds roar.
			var xml = TestProject.Write("chain.js",
				Doc("@namespace zoo") +
				Doc("An animal.", "@constructor") + "zoo.Animal = function() {};\n" +
				Doc("Eats.") + "zoo.Animal.prototype.eat = function() {};\n" +
				Doc("Sleeps.") + "zoo.Animal.prototype.sleep = function() {};\n" +
				Doc("A cat.", "@constructor") + "zoo.Cat = function() {};\nzoo.Cat.prototype = new zoo.Animal();\n" +
				Doc("Sleeps long.") + "zoo.Cat.prototype.sleep = function() {};\n" +
				Doc("A lion.", "@constructor") + "zoo.Lion = function() {};\nzoo.Lion.prototype = new zoo.Cat();\n" +
				Doc("Roars.") + "zoo.Lion.prototype.roar = function() {};\n").Model();

			var lion = Single(xml, "//namespace[@name='zoo']/members/classes/class[@name='Lion']");
			// Extends levels list the ancestors from the root down: Animal and then Cat.
			Assert.Equal(new[] { "Animal", "Cat" }, lion.SelectNodes("extends/level/type[@url]/@name").Cast<XmlNode>().Select(a => a.Value));
			Assert.Equal("Animal", Single(lion, "members/methods/method[@name='eat']").GetAttribute("inheritedFrom"));
			var sleep = Single(lion, "members/methods/method[@name='sleep']");
			Assert.Equal("Cat", sleep.GetAttribute("inheritedFrom"));
			// Lion inherits sleep from Cat, but the override link still goes to Animal's page,
			// where sleep was first declared.
			Assert.Equal("zoo.Animal.html#sleep", sleep.GetAttribute("overridesUrl"));
			Assert.Null(lion.SelectSingleNode("members/methods/method[@name='roar']/@inheritedFrom"));
		}

		[Fact]
		public void PrivateMembersAreMarkedAndLeftOutOfTheIndexWhenNotDocumented()
		{
			// Inside the constructor, this.balance is an instance member and the documented var
			// secret is private. The undocumented var counter is expected to be left out entirely.
			var code = Doc("@namespace bank") +
				Doc("An account.", "@constructor") + "bank.Account = function() {\n" +
				Doc("The balance.") + "\tthis.balance = 0;\n" + Doc("The owner's secret.") + "\tvar secret = 1;\n\tvar counter = 0;\n};\n" +
				Doc("Pays.") + "bank.Account.prototype.pay = function() {};\n" +
				Doc("Checks.", "@private") + "bank.Account.prototype.check = function() {};\n";
			var options = "outputMembersOnSinglePage=\"true\" documentPrivateMembers=\"false\"";
			var project = TestProject.Write("bank.js", code, options);
			var xml = project.Model();

			var account = Single(xml, "//class[@name='Account']");
			Assert.Equal("instance", Single(account, "members/properties/property[@name='balance']").GetAttribute("visibility"));
			Assert.Equal("private", Single(account, "members/properties/property[@name='secret']").GetAttribute("visibility"));
			Assert.Null(account.SelectSingleNode("members//*[@name='counter']"));
			Assert.Equal("prototype", Single(account, "members/methods/method[@name='pay']").GetAttribute("visibility"));
			Assert.Equal("private", Single(account, "members/methods/method[@name='check']").GetAttribute("visibility"));

			var index = project.Load("index.xml");
			Single(index, "//*[@name='pay']");
			// With documentPrivateMembers false, private members stay in the model but are kept
			// out of index.xml.
			Assert.Null(index.SelectSingleNode("//*[@name='check' or @name='secret']"));
		}

		[Fact]
		public void ParserSectionOfAProjectFileOverridesParserXml()
		{
			// The format entry changes the synopsis template for global variables. The mode's
			// order list names no object rule, so a literal like Colors is not expected to become
			// an object.
			var parser = "<parser><format><VariableSynopsisGlobal>global {0} of {1}</VariableSynopsisGlobal></format>" +
				"<modes><mode name=\"Global\" order=\"Namespace, Function, Variable\" /></modes></parser>";
			var files = new Dictionary<string, string> { { "a.js", Doc("A count.", "@type Number") + "var count = 0;\n" + Doc("Colors.") + "var Colors = { red: 1 };\n" } };
			var xml = TestProject.Write(files, parser: parser).Model();

			var count = Single(xml, "//variable[@name='count']");
			// The template "global {0} of {1}" receives the name and the type and gives "global
			// count of Number".
			Assert.Equal("global count of Number", count.GetAttribute("synopsis"));
			Assert.Equal(Mdn + "Number", count.GetAttribute("typeUrl"));
			Assert.Null(xml.SelectSingleNode("//object[@name='Colors']"));

			// The override stays with its project: the next project parses with Parser.xml's rules.
			xml = TestProject.Write(files).Model();
			Single(xml, "//object[@name='Colors']");
			Assert.Equal("var count : Number", Single(xml, "//variable[@name='count']").GetAttribute("synopsis"));
		}

		[Fact]
		public void FolderTakesItsExtensionsAndLeavesItsExcludes()
		{
			var files = new Dictionary<string, string>
			{
				{ "a.js", "function a() {}" },
				{ "lib/b.jsx", "function b() {}" },
				{ "c.txt", "function c() {}" },
				{ "lib/d.min.js", "function d() {}" }
			};
			// Only js and jsx files are taken. The exclude value holds space-separated patterns:
			// "\.min\.js$" drops d.min.js, and "unused" matches nothing here.
			var xml = TestProject.Write(files, folderAttributes: "extensions=\"js,jsx\" exclude=\"\\.min\\.js$ unused\"").Model();

			// Names are sorted, so the order in which files are found does not matter. Names hold
			// no folder, as b.jsx shows.
			var documents = xml.SelectNodes("/project/documents/document/@name").Cast<XmlNode>().Select(n => n.Value).OrderBy(n => n);
			Assert.Equal(new[] { "a.js", "b.jsx" }, documents);
		}
	}
}
