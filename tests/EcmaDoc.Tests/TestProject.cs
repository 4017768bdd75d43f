using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using EcmaDoc.Core;

namespace EcmaDoc.Tests
{
	/// <summary>
	/// A project in a new temporary folder: a copy of the README's example, or a project file and
	/// JavaScript files written by a test.
	/// </summary>
	internal class TestProject
	{
		private const string Options = "useMultipleInheritance=\"false\" outputMembersOnSinglePage=\"true\" outputDocuments=\"true\" documentPrivateMembers=\"true\" showPrivateMembers=\"false\"";

		private TestProject(string folder, string projectFile)
		{
			Folder = folder;
			ProjectFile = projectFile;
		}

		public string Folder { get; private set; }

		public string ProjectFile { get; private set; }

		public string Output
		{
			get { return Path.Combine(Folder, "output"); }
		}

		public static string NewFolder()
		{
			var folder = Path.Combine(Path.GetTempPath(), "ecmadoc-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// Copies the example folder at the repository's root.
		/// </summary>
		public static TestProject Example()
		{
			var source = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(source, "example", "example.xml")))
			{
				source = Path.GetDirectoryName(source.TrimEnd(Path.DirectorySeparatorChar));
			}
			source = Path.Combine(source, "example");

			var folder = NewFolder();
			foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				if (file.Contains(Path.DirectorySeparatorChar + "output" + Path.DirectorySeparatorChar))
				{
					continue;
				}
				var target = Path.Combine(folder, file.Substring(source.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
			return new TestProject(folder, Path.Combine(folder, "example.xml"));
		}

		/// <summary>
		/// Writes the files under src/ and a project file that reads that folder; options, folder
		/// attributes and a parser section replace the defaults when given.
		/// </summary>
		public static TestProject Write(IDictionary<string, string> files, string options = Options, string folderAttributes = "extensions=\"js\"", string parser = "", string output = "")
		{
			var folder = NewFolder();
			foreach (var file in files)
			{
				var path = Path.Combine(folder, "src", file.Key);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, file.Value);
			}
			var projectFile = Path.Combine(folder, "project.xml");
			File.WriteAllText(projectFile,
				"<project name=\"Test\" xmlns=\"http://www.peltetor.com/tools/ecmadoc\">" +
				"<output path=\"output\" " + output + "><theme>default</theme></output>" +
				"<sources><folder " + folderAttributes + ">src</folder></sources>" +
				"<options " + options + " />" + parser + "</project>");
			return new TestProject(folder, projectFile);
		}

		public static TestProject Write(string fileName, string code, string options = Options)
		{
			return Write(new Dictionary<string, string> { { fileName, code } }, options);
		}

		/// <summary>
		/// Replaces a piece of the project file, such as one option.
		/// </summary>
		public void Edit(string oldValue, string newValue)
		{
			File.WriteAllText(ProjectFile, File.ReadAllText(ProjectFile).Replace(oldValue, newValue));
		}

		public Project Run(string operation)
		{
			var project = Project.Create(ProjectFile);
			project.ExecuteOperation(operation);
			return project;
		}

		public XmlDocument Load(string fileName)
		{
			var xml = new XmlDocument();
			xml.Load(Path.Combine(Output, fileName));
			return xml;
		}

		public XmlDocument Model()
		{
			Run("Process object model");
			return Load("project.xml");
		}
	}
}
