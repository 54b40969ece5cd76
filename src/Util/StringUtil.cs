using System;
using System.Collections;
using System.Text;

namespace Util
{
	/// <summary>
	/// String helpers shared by the proxy, the script filter, the settings and the browser code.
	/// </summary>
	public class StringUtil
	{
		/// <summary>
		/// Puts a '\' before every character of s that is found in chars.
		/// </summary>
		public static string escapeString(string s, string chars)
		{
			StringBuilder sb = new StringBuilder();
			foreach(char c in s)
			{
				if(chars.IndexOf(c) >= 0)
					sb.Append('\\');
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <returns>The length of the longest element</returns>
		public static int getMaxLength(string[] a)
		{
			int max = 0;
			foreach(string s in a)
				max = (s != null && s.Length > max) ? s.Length : max;
			return max;
		}

		public static string convertToBase64(string s)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(s == null ? "" : s));
		}

		/// <summary>
		/// Reverses convertToBase64; null (an unset value) gives "".
		/// </summary>
		public static string convertFromBase64(string s)
		{
			return s == null ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(s));
		}

		/// <summary>
		/// Splits s on the whole delimiter.
		/// </summary>
		public static string[] splitString(string s, string delim)
		{
			return splitString(s, delim, false);
		}

		public static string[] splitString(string s, string delim, bool dropEmpty)
		{
			return s.Split(new string[]{ delim }, dropEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
		}

		/// <returns>{ the strings of a not in b, the strings of b not in a }; null counts as empty</returns>
		public static string[][] getDifferences(string[] a, string[] b)
		{
			a = a == null ? new string[0] : a;
			b = b == null ? new string[0] : b;
			return new string[][]{ minus(a, b), minus(b, a) };
		}

		private static string[] minus(string[] a, string[] b)
		{
			ArrayList l = new ArrayList();
			foreach(string s in a)
			{
				if(Array.IndexOf(b, s) < 0)
					l.Add(s);
			}
			return (string[])l.ToArray(typeof(string));
		}

		/// <summary>
		/// Turns any text into a number; never throws.
		/// </summary>
		public static long convertStringToInt(string s)
		{
			long n = 0;
			if(s != null)
			{
				foreach(char c in s)
					n += c;
			}
			return n;
		}

		/// <returns>The start of every occurrence of find in s, ascending</returns>
		public static int[] indexPositions(string s, string find)
		{
			return indexPositions(s, find, false);
		}

		public static int[] indexPositions(string s, string find, bool ignoreCase)
		{
			ArrayList l = new ArrayList();
			StringComparison cmp = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			for(int i = s.IndexOf(find, cmp); i >= 0; i = s.IndexOf(find, i + 1, cmp))
				l.Add(i);
			return (int[])l.ToArray(typeof(int));
		}

		/// <returns>The nearest index before i whose char is not in skip, else -1</returns>
		public static int previousIndexOfAnyOtherThan(string s, int i, char[] skip)
		{
			for(i = Math.Min(i, s.Length) - 1; i >= 0; i--)
			{
				if(Array.IndexOf(skip, s[i]) < 0)
					return i;
			}
			return -1;
		}

		/// <returns>The nearest index after i whose char is not in skip, else -1</returns>
		public static int indexOfAnyOtherThan(string s, int i, char[] skip)
		{
			for(i = Math.Max(i, -1) + 1; i < s.Length; i++)
			{
				if(Array.IndexOf(skip, s[i]) < 0)
					return i;
			}
			return -1;
		}

		/// <returns>The nearest index before i that is not white space, else -1</returns>
		public static int previousIndexOfNonWhiteSpace(string s, int i)
		{
			for(i = Math.Min(i, s.Length) - 1; i >= 0; i--)
			{
				if(!Char.IsWhiteSpace(s[i]))
					return i;
			}
			return -1;
		}

		/// <returns>The nearest index at or before i whose char is in any, else -1</returns>
		public static int previousIndexOfAny(string s, int i, char[] any)
		{
			return i < 0 ? -1 : s.LastIndexOfAny(any, Math.Min(i, s.Length - 1));
		}

		/// <returns>The first index from start of a char of any; with skipQuoted, chars inside a
		/// '...' or "..." literal are passed over. -1 if none.</returns>
		public static int unquotedIndexOfAny(string s, int start, char[] any, bool skipQuoted)
		{
			char quote = '\0';
			for(int i = Math.Max(start, 0); i < s.Length; i++)
			{
				char c = s[i];
				if(quote != '\0')
				{
					if(c == '\\')
						i++;
					else if(c == quote)
						quote = '\0';
				}
				else if(skipQuoted && (c == '\'' || c == '"'))
					quote = c;
				else if(Array.IndexOf(any, c) >= 0)
					return i;
			}
			return -1;
		}
	}
}
