/*
 * Checks the StringUtil searches and helpers on small strings, with the expected indices worked
 * out by hand.
 */
using Util;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The searches the script filter rests on, and the list and split helpers.
	/// </summary>
	public class StringUtilTests
	{
		private static char[] WS = {' ', '\t'};

		[Fact]
		public void indexPositionsFindsEveryOccurrenceAscending()
		{
			Assert.Equal(new int[]{0, 4, 8}, StringUtil.indexPositions("ab; ab; ab", "ab"));
			// Matches may overlap: aaa yields aa at 0 and again at 1.
			Assert.Equal(new int[]{0, 1}, StringUtil.indexPositions("aaa", "aa"));
			Assert.Empty(StringUtil.indexPositions("abc", "x"));
		}

		[Fact]
		public void neighbourSearchesExcludeTheStartIndex()
		{
			string s = "x = \tdoc";
			// From 5 the search passes the tab at 4 and the space at 3 and stops on = at 2; index
			// 5 itself is not tested.
			Assert.Equal(2, StringUtil.previousIndexOfAnyOtherThan(s, 5, WS));
			Assert.Equal(-1, StringUtil.previousIndexOfAnyOtherThan(s, 0, WS));
			Assert.Equal(5, StringUtil.indexOfAnyOtherThan(s, 2, WS));
			Assert.Equal(-1, StringUtil.indexOfAnyOtherThan(s, 7, WS));
			Assert.Equal(0, StringUtil.previousIndexOfNonWhiteSpace(s, 2));
			Assert.Equal(-1, StringUtil.previousIndexOfNonWhiteSpace(s, -1));
			Assert.Equal(1, StringUtil.previousIndexOfAny("a;b;c", 2, new char[]{';'}));
		}

		[Fact]
		public void unquotedIndexOfAnySkipsStringLiterals()
		{
			char[] ends = {';', '\n'};
			// With the flag true both quote kinds are skipped, and the escaped quote at 13 does
			// not end the single-quoted literal, so the first free semicolon is at 19.
			Assert.Equal(19, StringUtil.unquotedIndexOfAny("c=\"a;b\" + 'x;\\';y' ;", 0, ends, true));
			// With the flag false, the semicolon at 4 inside the double quotes is returned.
			Assert.Equal(4, StringUtil.unquotedIndexOfAny("c=\"a;b\";", 0, ends, false));
			// An unclosed quote hides every later end character.
			Assert.Equal(-1, StringUtil.unquotedIndexOfAny("c=\"a;b;", 0, ends, true));
		}

		[Fact]
		public void getDifferencesGivesBothSides()
		{
			string[][] d = StringUtil.getDifferences(new string[]{"a", "b", "c"}, new string[]{"b", "d"});
			Assert.Equal(new string[]{"a", "c"}, d[0]);
			Assert.Equal(new string[]{"d"}, d[1]);
			Assert.Equal(new string[]{"x"}, StringUtil.getDifferences(new string[]{"x"}, null)[0]);
		}

		[Fact]
		public void splitStringKeepsOrDropsEmptyPieces()
		{
			Assert.Equal(new string[]{"HTTP/1.1", "", "200"}, StringUtil.splitString("HTTP/1.1  200", " "));
			Assert.Equal(new string[]{"HTTP/1.1", "200"}, StringUtil.splitString("HTTP/1.1  200", " ", true));
			Assert.Equal(new string[]{"a", "b"}, StringUtil.splitString("a\r\nb", "\r\n"));
		}
	}
}
