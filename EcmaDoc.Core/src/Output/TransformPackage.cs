namespace EcmaDoc.Core.Output
{
	using System.Collections.Generic;
	using System.IO;
	using System.Xml;
	using System.Xml.Xsl;

	/// <summary>
	/// The stylesheets of a project's theme (Resources/Themes/&lt;theme&gt;), which render the
	/// model's XML to HTML pages.
	/// </summary>
	internal class TransformPackage
	{
		private readonly Project project;

		private readonly string themePath;

		public TransformPackage(Project project)
		{
			this.project = project;
			this.themePath = Utilities.ExpandPath(Path.Combine("Resources", "Themes", project.Info.Theme));

			this.XsltProject = this.Load("project.xsl");
			this.XsltContents = this.Load("contents.xsl");
			this.XsltIndex = this.Load("index.xsl");
			this.XsltDefault = this.Load("default.xsl");
			this.XsltNamespace = this.Load("namespace.xsl");
			this.XsltObject = this.Load("object.xsl");
		}

		public XslCompiledTransform XsltProject { get; private set; }

		public XslCompiledTransform XsltContents { get; private set; }

		public XslCompiledTransform XsltIndex { get; private set; }

		public XslCompiledTransform XsltDefault { get; private set; }

		public XslCompiledTransform XsltNamespace { get; private set; }

		public XslCompiledTransform XsltObject { get; private set; }

		public void Transform(XslCompiledTransform stylesheet, XmlDocument document, XmlNode contextNode, string outputPath)
		{
			this.Transform(stylesheet, document, contextNode, outputPath, null);
		}

		/// <summary>
		/// Writes one page, rendered with the given node of the document as its context node and
		/// the parameters as stylesheet parameters.
		/// </summary>
		public void Transform(XslCompiledTransform stylesheet, XmlDocument document, XmlNode contextNode, string outputPath, Dictionary<string, object> parameters)
		{
			var arguments = new XsltArgumentList();
			// The project page lists the documents only when their pages are written.
			arguments.AddParam("outputDocuments", string.Empty, this.project.Info.OutputDocuments.ToString().ToLower());
			if (parameters != null)
			{
				foreach (var parameter in parameters)
				{
					arguments.AddParam(parameter.Key, string.Empty, parameter.Value);
				}
			}

			using (var writer = new StreamWriter(outputPath))
			{
				stylesheet.Transform(contextNode, arguments, writer);
			}
		}

		/// <summary>
		/// Copies the theme's files other than its stylesheets into the output folder.
		/// </summary>
		public void CopyResources()
		{
			foreach (var file in Directory.GetFiles(this.themePath))
			{
				if (Path.GetExtension(file) != ".xsl")
				{
					File.Copy(file, this.project.Info.ExpandOutputPath(Path.GetFileName(file)), true);
				}
			}
		}

		private XslCompiledTransform Load(string fileName)
		{
			var stylesheet = new XslCompiledTransform();
			stylesheet.Load(Path.Combine(this.themePath, fileName));
			return stylesheet;
		}
	}
}
