using System;
using System.Text.RegularExpressions;
using System.Text;

namespace Util.Text {
	/// <summary>
	/// A csh-style wildcard implementation. <br>
	///   This implementation supports:<br>
	///  * - any string<br>
	///  ? - zero or one character<br>
	///  + - one or more characters<br>
	///  # - exactly one character of the fill-in class. createExpression() inserts the fill-in without a quantifier for '#'.<br>
	/// </summary>

	public class Wildcard
	{
		/// <summary>
		/// Kept for reference; createExpression does not read it.
		/// </summary>
		protected const string backslashed = "\\?\\+\\(\\)\\|\\[\\]";
		/// <summary>
		/// Used as the PUNCTUATION fill-in class. It is placed inside brackets, so the backslashes
		/// keep ?, +, (, ), |, [ and ] literal within the class.
		/// </summary>
		protected const string punctuations = "!\"#$%&'*,-./:;<=>@\\^_`{}~\\?\\+\\(\\)\\|\\[\\]";
		protected string wildcard;
		protected WildcardOption option;
		protected bool ignoringCase;
		protected string fillIn;
		public Regex expression;

		/// <summary>
		/// Same value as getWildcardOption().
		/// </summary>
		public WildcardOption Wild {
			get { return option; }
		}

		public bool IgnoreCase {
			get { return ignoringCase; }
			// The regex is rebuilt only when the flag actually changes, so setting the same value
			// again costs nothing.
			set {
				if(ignoringCase != value) {
					ignoringCase = value;
					expression = createExpression(wildcard, fillIn, ignoringCase);
				}
			}
		}

		/// <summary>
		/// Indexed by the enum's integer value, so the order must match WildcardOption exactly.
		/// Index 8 (CHAR_ARRAY) is an empty placeholder; the char-array constructor builds its own
		/// fill-in instead.
		/// </summary>
		protected static string [] fillIns = new string [] {".", "A-Za-z0-9", "A-Za-z", "A-Z", "a-z", "0-9", " \n\f\r\t\v", punctuations, ""};	//must follow the order of constants defined in WildcardOption!

		//
		//	Constructor
		//

		public Wildcard(string wildcard): this(wildcard, WildcardOption.ANY, false) {}

		/// <summary>
		/// Uses the ANY fill-in, so each wildcard matches any character.
		/// </summary>
		public Wildcard(string wildcard, bool ignoreCase): this(wildcard, WildcardOption.ANY, ignoreCase) {}

		public Wildcard(string wildcard, WildcardOption option): this(wildcard, option, false) {}

		/// <summary>
		/// Construct a wildcard. The wildcard is generated with a Regex.
		/// </summary>
		/// <param name="wildcard">Describes the string pattern. There are four wildcards as follows: </br>
		/// * - any string </br>
		/// ? - zero or one character </br>
		/// + - at least one character</br>
		/// # - exactly one character of the fill-in class.
		/// </param>
		/// <param name="option">There are 9 constant values provided for common option choosing. 
		/// If you are sure to use another substitute pattern, you invoke the other constructor with char array.</param>
		/// <param name="ignoreCase">ignoring the case when true</param>
		public Wildcard(string wildcard, WildcardOption option, bool ignoreCase) {
			// The pattern must be non-null and non-empty before any escaping or regex building
			// happens.
			if(wildcard == null)
				throw(new ArgumentNullException("wildcard can not be null"));
			if(wildcard.Length <= 0)
				throw(new ArgumentException("wildcard must have a positive length"));
			// CHAR_ARRAY has no fixed class in fillIns, so it is accepted only through the char[]
			// constructors.
			if(option == WildcardOption.CHAR_ARRAY)
				throw(new ArgumentException("this constructor can't take CHAR_ARRAY as its option"));

			this.wildcard = StringUtil.escapeString(wildcard, "()|[]^$");
			this.option = option;
			// GetHashCode on an enum returns its underlying value, so ALPHA (2) selects "A-Za-z".
			fillIn = fillIns[option.GetHashCode()];
			ignoringCase = ignoreCase;
			// Built once here. Later only IgnoreCase rebuilds it; the pattern and fill-in stay
			// fixed after construction.
			expression = createExpression(this.wildcard, fillIn, ignoreCase);
		}

		public Wildcard(string wildcard, char[] array_option): this(wildcard, array_option, false) {}

		/// <summary>
		/// Construct a wildcard. The wildcard is generated with a Regex.
		/// </summary>
		/// <param name="wildcard">Describes the string pattern. There are four wildcards as follows: </br>
		/// * - any string </br>
		/// ? - zero or one character </br>
		/// + - at least one character</br>
		/// # - exactly one character of the fill-in class.
		/// </param>
		/// <param name="array_option">defines what kind of char matches the wildcard <see cref="#WildcardOption.CHAR_ARRAY"/> 
		/// <i>you have to ensure to take care of regular symbol transformations and heading &amp; tailing matching characters positions (^ and $) by yourself</i></param>
		/// <param name="ignoreCase">ignoring the case when true</param>
		public Wildcard(string wildcard, char[] array_option, bool ignoreCase) {
			if(wildcard == null)
				throw(new ArgumentNullException("wildcard can not be null"));
			if(wildcard.Length <= 0)
				throw(new ArgumentException("wildcard must have a positive length"));
			if(array_option == null)
				throw(new ArgumentNullException("array_option can not be null"));
			// An empty array would produce an empty class "[]" in the regex.
			if(array_option.Length == 0)
				throw(new ArgumentException("array_option must have a positive length"));

			this.wildcard = StringUtil.escapeString(wildcard, "()|[]^$");
			// The option is fixed to CHAR_ARRAY so getWildcardOption reports that a custom class
			// is in use.
			option = WildcardOption.CHAR_ARRAY;
			// Unlike the option constructor, this also escapes ?, + and *, because the chars are
			// used as-is inside a bracket class.
			fillIn = StringUtil.escapeString(new string(array_option), "?+*()|[]");
			ignoringCase = ignoreCase;
			expression = createExpression(this.wildcard, fillIn, ignoreCase);
		}

		/// <summary>
		/// obtain the wildcard for this <code>WildCard</code>.
		/// </summary>
		/// <returns>the wildcard.</returns>
		public string getWildcard() { return wildcard; }

		/// <summary>
		/// Implement a match algorithm.
		/// </summary>
		/// <param name="s">String to test whether it matches the wildcard.</param>
		/// <returns><code>true</code> if the given string matches the wildcard, othewise <code>false</code> (also for null).</returns>
		public bool isMatch(string s) {
			// A null input is reported as no match rather than passed to Regex.IsMatch.
			return s != null && expression.IsMatch(s); 
		}

		/// <summary>
		/// obtain the wildcard option for this <code>WildCard</code>.
		/// </summary>
		/// <returns>the wildcard option.</returns>
		public WildcardOption getWildcardOption() {
			return option; 
		}

		/// <summary>
		/// Create a Regex which can match a pattern described by the wildcard.
		/// </summary>
		/// <param name="wildcard">the raw wildcard</param>
		/// <param name="fillIn">the pattern form of the wildcard option</param>
		/// <param name="ignoreCase">ignores case when passed true </param>
		/// <returns>a Regex for matching wildcard</returns>
		protected Regex createExpression(string wildcard, string fillIn, bool ignoreCase) {
			StringBuilder sb = new StringBuilder();
			// The pattern is translated one character at a time. A backslash makes the next
			// character literal.
			CharEnumerator iter = wildcard.GetEnumerator();
			bool backSlashed = false;
			// The result is anchored at both ends, so the whole input must match and not just a
			// substring.
			sb.Append('^');

			while(iter.MoveNext()) {
				char c = iter.Current;
				// The previous character was a backslash, so this one is emitted escaped and loses
				// any wildcard meaning.
				if(backSlashed) {
					backSlashed = false;
					sb.Append('\\');
					sb.Append(c);
				} else {
					switch(c) {
						// challenge patterns
						case '#':
						// Example with ANY: "a*.txt" becomes "^a.*[.]txt$". With ALPHA, "?"
						// becomes "[A-Za-z]?".
						case '*':
						case '+':
						case '?':
							// "." is a specific character
							if(!fillIn.Equals("."))
								sb.Append('[');
							sb.Append(fillIn);
							if(!fillIn.Equals("."))
								sb.Append(']');

							// The pattern char itself serves as the quantifier (*, + or ?). '#'
							// takes none, so it matches exactly one character.
							if(c != '#')
								sb.Append(c);

							break;
						// A literal dot in the pattern must not act as the regex any-character.
						case '.':
							sb.Append("[.]");
							break;
						case '\\':
							backSlashed = true;
							break;
						// all other charaters
						default:
							sb.Append(c);
							break;
					}
				}
			} //while 
			// If the pattern ends on a backslash, the escape flag is still pending and is applied
			// to the closing "$".
			sb.Append(backSlashed ? "\\$" : "$");

			return new Regex(sb.ToString(), ignoreCase ? RegexOptions.IgnoreCase: RegexOptions.None);
		}
	}
}
