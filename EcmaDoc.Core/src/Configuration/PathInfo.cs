/*
 * Describes one source location for the parser: a path, the file extensions to include and regular
 * expressions for files to skip. Both constructors default the extensions to "js". The XML
 * constructor reads the path from the element text and the optional "extensions" and "exclude"
 * attributes. Setting Extensions derives IncludeExtensions, and setting Excludes rebuilds the
 * patterns that IsValidFile checks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace EcmaDoc.Core.Configuration
{
    public class PathInfo
    {
        /// <summary>
        /// Compiled form of Excludes, rebuilt whenever Excludes is set.
        /// </summary>
        private readonly List<Regex> excludePatterns = new List<Regex>();

        private string excludes;

        private string extensions;

        public PathInfo(string path)
        {
            Path = path;
            Extensions = "js";
        }

        public PathInfo(XmlElement configElement)
        {
            Path = configElement.InnerText;

            if (!string.IsNullOrEmpty(configElement.GetAttribute("extensions")))
            {
                Extensions = configElement.GetAttribute("extensions");
            }
            else
            {
                Extensions = "js";
            }

            if (!string.IsNullOrEmpty(configElement.GetAttribute("exclude")))
            {
                Excludes = configElement.GetAttribute("exclude");
            }
        }

        public string Path { get; set; }

        /// <summary>
        /// Space-separated regular expressions. Assigning clears the old patterns first, so an
        /// empty or null value leaves no exclusions. An invalid pattern raises
        /// ConfigurationException with the pattern and the regex error, and the patterns before it
        /// stay in the list.
        /// </summary>
        public string Excludes
        {
            get { return excludes; }
            set
            {
                excludes = value;
                excludePatterns.Clear();
                if (!string.IsNullOrEmpty(excludes))
                {
                    var expressions = excludes.Split(' ');
                    foreach (var expr in expressions)
                    {
                        Regex exprInst;
                        try
                        {
                            exprInst = new Regex(expr);
                        }
                        catch (System.Exception e)
                        {
                            throw new ConfigurationException(string.Format("The regular expression '{0}' is invalid: {1}", expr, e.Message), e);
                        }

                        excludePatterns.Add(exprInst);
                    }
                }
            }
        }

        /// <summary>
        /// Comma- or pipe-separated extensions; for example "js,htm" gives IncludeExtensions
        /// "*.js;*.htm". An empty value leaves IncludeExtensions as it was.
        /// </summary>
        public string Extensions
        {
            get { return extensions; }
            set
            {
                extensions = value;
                if (!string.IsNullOrEmpty(extensions))
                {
                    var filters = extensions.Split(',', '|');
                    for (int i = 0; i < filters.Length; i++)
                    {
                        filters[i] = "*." + filters[i];
                    }
                    IncludeExtensions = filters.Join(";");
                }
            }
        }

        internal string IncludeExtensions { get; private set; }

        /// <summary>
        /// True when no exclude pattern matches anywhere in the path, so with no patterns every
        /// file is valid.
        /// </summary>
        internal bool IsValidFile(string filePath)
        {
            return excludePatterns.All(expr => !expr.IsMatch(filePath));
        }
    }
}
