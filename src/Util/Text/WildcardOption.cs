namespace Util.Text {
	/// <summary>
	/// The declaration order sets the integer values that Wildcard uses to index its fillIns table.
	/// Reordering or inserting members changes which character class each option selects.
	/// CHAR_ARRAY must stay last, since it has no entry of its own in that table.
	/// </summary>
	public enum WildcardOption {
		/// <summary>
		/// Any character (Default)
		/// </summary>
		ANY, 
		/// <summary>
		/// Specifying alpha numeric character.
		/// </summary>
		ALPHA_NUMERIC, 
		/// <summary>
		/// Specifying alphabetic character.
		/// </summary>
		ALPHA, 
		/// <summary>
		///  Specifying upper case alphabetic character.
		/// </summary>
		UPPER_ALPHA, 
		/// <summary>
		/// Specifying lower case alphabetic character.
		/// </summary>
		LOWER_ALPHA, 
		/// <summary>
		/// Specifying digits character.
		/// </summary>
		DIGITS, 
		/// <summary>
		/// Specifying white space (such as [\n\f\r\t\v])
		/// </summary>
		WHITESPACE, 
		/// <summary>
		/// Specifying punctuation (in [!\"#$%&amp;\'*,-./:;&lt;=&gt;@\\^_`{}~\\?\\+\\(\\)\\|\\[\\] ])
		/// </summary>
		PUNCTUATION, 
		/// <summary>
		/// Specifying available characters in char array pattern 
		/// </summary>
		CHAR_ARRAY
	}

}
