using System;
using System.Drawing;

namespace Data
{
	public class Constants
	{
		/// <summary> Dimensions of the cookie jar: indexing
		/// 
		/// </summary>
		/// <seealso cref="data.CookieAction">
		/// </seealso>
		public static int ACTION_SIZE = CookieAction.REJECT.GetHashCode() + 1;
        /// <summary>
        /// The extended action set is sized from its own REJECT value, so the two action sets may
        /// differ in length.
        /// </summary>
        public static int EXT_ACTION_SIZE = ExtCookieAction.REJECT.GetHashCode() + 1;


		/// <summary> Dimensions of the cookie jar: indexing
		/// 
		/// </summary>
		/// <seealso cref="data.CookieType">
		/// </seealso>
		public static int TYPE_SIZE = CookieType.SITETRACKING.GetHashCode() + 1;

		/// <seealso cref="data.CookieAddress">
		/// </seealso>
		public static int SPECIFIC_SIZE = SpecificLevel.SPECIFIC.GetHashCode() + 1;

		// VERY SPECIFIC FOR RATING!  

		/// <summary> For Specificity level
		/// 
		/// </summary>
		/// <seealso cref="data.TestData.DomainRating">
		/// </seealso>
		public static int RATING_SIZE = RatingLevel.CERTAIN.GetHashCode() + 1;

		// GUI DEPENDENT!

		/// <summary> For Validity level to map to the Taskbar Icon
		/// 
		/// </summary>
		/// <seealso cref="data.TestData.CookieValidity">
		/// </seealso>
		public static int ICON_STATE_SIZE = IconState.DISABLE.GetHashCode() + 1;

		/// <summary>
		/// The trial title is built from the licensed title, so renaming the product changes both.
		/// </summary>
		public const string LICENSED_TITLE = "Cookie Crusher";
		public const string TRIAL_TITLE = LICENSED_TITLE + " (30-Day Trial Version)";
		public const string HELP_FILENAME = "\\cchelp.chm";
		public const System.String DEFAULT_ADDRESS = "127.0.0.1";
		public static Color BLUE_COLOR = Color.FromArgb(0, 0, 102);
		public static Color BACKGROUND_COLOR = Color.FromArgb(224, 224, 224);
		/// <summary>
		/// Format pattern for cookie expiry dates, the form browsers read (Mon, 01-Jan-2001
		/// 00:00:00 GMT); write it with the invariant culture so the names stay English.
		/// </summary>
		public const string COOKIE_DATE_FORMAT = "ddd, dd-MMM-yyyy HH:mm:ss 'GMT'";
		public const string PROCESS = "ccrusher";
		/// <summary>
		/// The last entry is the vertical tab, written as a Unicode escape because it has no short
		/// escape of its own here.
		/// </summary>
		public static char[] WHITESPACE_CHARS = {' ', '\n', '\f', '\r', '\t', '\u000b'};
		public static char[] OPERATOR_CHARS = {'+', '-', '*', '/', '%'};
	}
}
