using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Xml;
using EcmaDoc.Core.Items;

namespace EcmaDoc.Core.Configuration {
  /// <summary>
  /// Provides information about how an ECMAScript keyword should be handled.
  /// </summary>
  public class TokenInfo {
    private readonly NameValueCollection matchMap = new NameValueCollection();

    /// <summary>
    /// Initializes a new instance of the <see cref="TokenInfo"/> class from a
    /// &lt;token&gt; element within an XML configuration file.
    /// </summary>
    /// <param name="tokenNode">An XML element, expected to be a &lt;token&gt; element,
    /// from a configuration file.</param>
    public TokenInfo(XmlElement tokenNode) {
      // "@" is stripped from the name only; handler, value and match are read verbatim, and a
      // missing attribute yields an empty string rather than null.
      Name = tokenNode.GetAttribute("name").Replace("@", string.Empty);
      Handler = tokenNode.GetAttribute("handler");
      Value = tokenNode.GetAttribute("value");
      MatchPattern = tokenNode.GetAttribute("match");
      if (!string.IsNullOrEmpty(MatchPattern)) {
        // Records named groups written as (?'name'...) in the order they appear, keyed "1", "2",
        // ... so Parse can map group numbers back to names. For example "(?'a'x)(?'b'y)" gives
        // {"1":"a","2":"b"}.
        for (Match m = Regex.Match(MatchPattern, @"\(\?'([^']+)'"); m.Success; m = m.NextMatch()) {
          // Keys are built from the running count, so a repeated group name still takes a new
          // slot.
          string key = (matchMap.Count + 1).ToString();
          string value = m.Groups[1].Value;
          // Only the (?'name') form is counted; (?<name>) groups and unnamed groups are never
          // recorded, so their numbers can no longer line up with the keys.
          matchMap[key] = value;
        }
      }
    }

    /// <summary>Gets the name of the token.</summary>
    /// <remarks>The name is used by self-documenting code to identify the token. Any "@"
    /// characters are removed from the name since ECMAScript prohibits keywords that start
    /// with "@". If an ECMAScript token can be declared that includes the @ character, this
    /// code will have to be rewritten.</remarks>
    public string Name { get; private set; }

    /// <summary>Gets the name of the tag handler to handle this token type.</summary>
    public string Handler { get; private set; }

    /// <summary>Gets the literal value that can be used to identify the token.</summary>
    /// <remarks>The value is the exact text string that indicates that a token is of the
    /// specified type. For example, for the "if" token type, the value is "if".
    /// Either Value or MatchPattern must be assigned a value.</remarks>
    public string Value { get; private set; }

    /// <summary>Gets the pattern that identifies the token.</summary>
    /// <remarks>The pattern is used instead of Value in situations where values can contain
    /// variable text, in which case a regular expression must describe what possible values
    /// can exist. For example, for the "function" token type, the pattern may be
    /// "function\s+?" because the function keyword can be followed by a name or other
    /// syntax. Either Value or MatchPattern must be assigned a value.</remarks>
    public string MatchPattern { get; private set; }

    /// <summary>
    /// Returns a <see cref="TokenMatch" /> object that indicates how to handle the given token.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <returns>A <see cref="TokenMatch"/> object that indicates how the token should be
    /// handled based upon the loaded configuration file.</returns>
    /// <remarks>
    /// <para>The TokenMatch object is a key to the kind of documentation that can be generated.
    /// It contains a Handler which identifies which code can take over parsing the code,
    /// the Name and Value of the token to use in case the token type can be distinguished
    /// syntactically rather than approximated semantically, and the specific text that
    /// matched the token (if MatchPattern).</para>
    /// <para>The parser will match tokens in the order that they are encountered in the
    /// configuration file (from the top down).</para>
    /// </remarks>
    /// <seealso cref="TokenMatch" />
    public TokenMatch Parse(Token token) {
      TokenMatch result = new TokenMatch(Name, token.Value);
      // A literal Value takes precedence; the pattern is only consulted when Value is empty.
      if (!string.IsNullOrEmpty(Value)) {
        result.Data["value"] = Value;
      } else if (matchMap.Count > 0) {
        // The match is re-run on the token text; if it fails, Groups still holds one group per
        // pattern group, each with an empty value, so every mapped key is set to "".
        Match m = Regex.Match(token.Value, MatchPattern);
        for (int i = 1; i < m.Groups.Count; i++) {
          // Group numbers come from the runtime regex and names from the recorded order; the two
          // agree only when every capturing group is a named (?'...') group.
          string keyname = matchMap[i.ToString()];
          if (keyname != null) {
            string capture = m.Groups[i].Value;
            result.Data[keyname] = capture;
          }
        }
      }
      return result;
    }

    internal XmlElement ToXml(XmlDocument ownerDoc) {
      // Tokens are written in a namespace, while Argument and CodeItem elements are created with
      // none.
      XmlElement tokenNode = ownerDoc.CreateElement("token", "http://www.peltetor.example/tools/ecmadoc");
      tokenNode.SetAttribute("name", Name);
      tokenNode.SetAttribute("handler", Handler);
      if (!string.IsNullOrEmpty(Value)) {
        tokenNode.SetAttribute("value", Value);
      } else {
        tokenNode.SetAttribute("match", MatchPattern);
      }
      return tokenNode;
    }
  }

  /// <summary>
  /// Represents information about how a given token should be handled.
  /// </summary>
  /// <seealso cref="TokenInfo.Parse" />
  /// <seealso cref="TokenInfo.Handler" />
  public class TokenMatch {
    /// <summary>
    /// Initializes a new instance of the <see cref="TokenMatch" /> class.
    /// </summary>
    /// <param name="name">The friendly name of the token.</param>
    /// <param name="value">The value of the token, which are the characters that were
    /// interpreted as being the token.</param>
    public TokenMatch(string name, string value) {
      Name = name;
      Value = value;

      // Starts empty; Parse fills it with "value" or with the named captures.
      Data = new NameValueCollection();
    }

    /// <summary>
    /// Gets the friendly name of the token.
    /// </summary>
    /// <remarks>For example, a Name may indicate that the given characters are the "if"
    /// keyword. Note that the token.Value value is "if", whereas if the token type is
    /// a variable, the token.Value would be whatever value the variable's name is. </remarks>
    public string Name { get; private set; }

    /// <summary>
    /// Gets the value of the token, typically the character(s) that were considered the token.
    /// </summary>
    public string Value { get; private set; }

    /// <summary>
    /// Gets a collection of data that is specific to the token's type.
    /// </summary>
    public NameValueCollection Data { get; private set; }
  }
}
