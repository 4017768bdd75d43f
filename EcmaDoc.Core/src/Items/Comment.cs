using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using EcmaDoc.Core.Configuration;

namespace EcmaDoc.Core.Items
{
	/// <summary>
	/// Parsed doc comment owned by one code item; the constructor splits the raw text into summary,
	/// description and tokens, then runs the configured token handlers against the owner.
	/// </summary>
	public class Comment
	{
		#region Fields
		internal const string NodeName = "documentation";
        #endregion Fields

        #region Constructor
        /// <summary>
        /// Initializes the Comment instance
        /// </summary>
        protected Comment(string commentString, CodeItem ownerMember)
        {
            RawString = commentString;
            OwnerMember = ownerMember;

            // Parse must run before ProcessTokens, since it creates the Tokens list that
            // ProcessTokens walks.
            Parse(commentString);
            ProcessTokens();                   
        }
        #endregion Constructor

        #region Properties
        /// <summary>Gets or sets a comment description that represents all comments except for those that start with an @. Such as @param or @returns.</summary>
        public string Description { get; internal set; }

        /// <summary>Gets the raw comment string.</summary>
        public string RawString { get; private set; }
        
        /// <summary>Gets the instance that owns this doc.</summary>
        public CodeItem OwnerMember { get; private set; }

        /// <summary>Gets or sets a summary that would be the first line of the comment.</summary>
        public string Summary { get; internal set; }

        /// <summary>Gets a list of unserialized tokens. Tokens are all raw comments obtained by splitting at the "@x" boundary, where x is the matched token.</summary>
        public List<Token> Tokens { get; private set; }
		#endregion Properties

        #region Static
        /// <summary>
        /// Creates a comment that has no tokens.
        /// </summary>
        public static Comment Create(CodeItem ownerMember)
        {
            if (ownerMember == null)
                throw new ArgumentNullException("ownerMember");

            // Unlike the string overload, this always yields an instance, with empty summary,
            // description and token list.
            return new Comment(string.Empty, ownerMember);
        }

        /// <summary>
        /// Creates a comment instance from raw documentation string.
        /// </summary>
        public static Comment Create(string commentString, CodeItem ownerMember)
        {
            // A null or empty string returns null rather than an empty comment, so callers must
            // handle a null Comment.
            if (string.IsNullOrEmpty(commentString))
                return null;

            if (ownerMember == null)
				throw new ArgumentNullException("ownerMember");
            
			return new Comment(commentString, ownerMember);
        }

        /// <summary>
        /// Creates a comment instance from an unserialized xml node.
        /// </summary>
        public static Comment Create(XmlElement commentNode, CodeItem ownerMember)
        {
            // Round-trips only the rawString attribute; summary and description are rebuilt by
            // parsing rather than read from child nodes.
            if (commentNode == null || string.IsNullOrEmpty(commentNode.GetAttribute("rawString")))
                return null;

            if (ownerMember == null)
                throw new ArgumentNullException("ownerMember");

            return new Comment(commentNode.GetAttribute("rawString"), ownerMember);
        }
        #endregion Static

        #region Methods
        /// <summary>Converts unserialized tokens into serialized tokens.</summary>
        internal void ProcessTokens()
        {
			ParserConfig Config = OwnerMember.Config;   // Configuration is needed when parsing tokens (eg @link)

			foreach (var Token in Tokens)
			{
				// Tokens with no configured entry are skipped silently; only parse failures and
				// missing handlers are logged.
				if (!Config.Tokens.ContainsKey(Token.Name))
					continue;

				TokenInfo Info = Config.Tokens[Token.Name];
				TokenMatch Match = Info.Parse(Token);
				// An empty Data collection is treated as a parse failure and the handler is never
				// called for it.
				if (Match.Data.Count == 0)
				{
					Log.WriteLine(LogCategory.Error, "Processing token {0} failed because token value {1} could not be parsed.", Match.Name, Match.Value);
					continue;
				}

				if (!Config.TokenHandlers.ContainsKey(Info.Handler))
				{
					Log.WriteLine(LogCategory.Error, "There is no token handler registered for token {0}", Token.Name);
					continue;
				}
				
				var TokenHandler = Config.TokenHandlers[Info.Handler];
				// Handlers act on the owner item, so running them mutates that item as a side
				// effect of constructing the comment.
				TokenHandler(OwnerMember, Match);
			}
        }

        /// <summary>
		/// Exports this comment instance into an XmlElement.
		/// </summary>
		internal XmlElement ToXml(XmlDocument ownerDocument)
		{
			XmlElement CommentNode = ownerDocument.CreateElement(NodeName);
            CommentNode.SetAttribute("rawString", RawString);

            if (!string.IsNullOrEmpty(Summary))
            {
                XmlElement SummaryNode = ownerDocument.CreateElement("summary");
                SummaryNode.InnerText = Summary;
                CommentNode.AppendChild(SummaryNode);
            }
            // Description is only written when it differs from the summary, avoiding a duplicated
            // node.
            if (!string.IsNullOrEmpty(Description) && Summary != Description)
            {
                XmlElement DescriptionNode = ownerDocument.CreateElement("description");
                DescriptionNode.InnerText = Description;
                CommentNode.AppendChild(DescriptionNode);
            }
            
			return CommentNode;
		}
        #endregion Methods

        #region Privates
        /// <summary>
        /// Everything from the first line starting with "@" onward goes to tokens, even later lines
        /// without "@"; only line 0 can become the summary.
        /// </summary>
        protected virtual void Parse(string commentString)
        {
            this.Tokens = new List<Token>();

            /* Remove leading * and extra carriage returns */
            commentString = Regex.Replace(commentString, @"^\s*\*[ ]?", string.Empty, RegexOptions.Multiline);
            // Carriage returns are dropped so the split on newline below handles CRLF input.
            commentString = Regex.Replace(commentString, @"\r", string.Empty);

            /* Split string by the "@" token we're interested in. If we encounter the token we will store the rest in tokens
             * Also pay attention to the first line, which we will use for the summary */
            StringBuilder LongDescription = new StringBuilder();
            StringBuilder Tokens = new StringBuilder();
            bool TokenMatched = false;
            string[] Lines = commentString.Split(new char[] { '\n' });
            for (int i = 0; i < Lines.Length; i++)
            {
				// Trailing whitespace only is removed; the "@" test below needs the line to start
				// exactly at column 0 after the star prefix is stripped.
				string Line = Lines[i].TrimEnd();
                
				/* Match token */
                if (Line.IndexOf("@") == 0)
                    TokenMatched = true;

                /* If we have matched a token we will store everything in tokens */
                if (TokenMatched)
                    Tokens.AppendLine(Line);
                else
                {
                    /* If we are on the first line then it should be the summary otherwise the long desc */
                    if (i == 0)
                        Summary = Line;
                    else
                        LongDescription.AppendLine(Line);
                }
            }

            /* Assign the long description */
            this.Description = LongDescription.ToString().Trim();
            
            /* Prepare tokens now */
            string TokensString = Tokens.ToString();

            // Each match takes "@name" and the text up to the next "@" or end; for "@param a
            // x\n@returns y" this gives ("@param","a x") and ("@returns","y"). An "@" inside a
            // value also starts a new token.
            for (Match Match = Regex.Match(TokensString, @"(@[\S]+)(?:\s+([\s\S]*?))?(?=@|$)"); Match.Success; Match = Match.NextMatch())
            {
                /* Find the next token */
                this.Tokens.Add(new Token(Match.Groups[1].Value, Match.Groups[2].Value.Trim()));
            }
        }
        #endregion Privates
    }
}
