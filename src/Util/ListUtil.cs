using System;
using System.Collections;
using System.Text;

namespace Util
{
	public class ListUtil
	{
		/// <summary>
		/// Convert a list to an array, using the List's toString()
		/// method on each element
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		public static string[] listToStringArray(IList c) {
			string[] array = new string[c.Count];
			for (int i = 0; i < array.Length; i++) {
				array[i] = c[i].ToString();
			}
			return array;
		}

		public static string listToString(IList c) {
			return listToString(c, null);
		}

		
		public static string listToString(IList c, string separator) {
			StringBuilder sb = new StringBuilder();

			for(int i=0; i<c.Count; i++) {
				sb.Append((i>0 && separator != null) ? separator : "");
				sb.Append(c[i].ToString());
			}

			return sb.ToString();
		}

		/// <summary>
		/// Given an IList, remove all objects that are duplicates
		/// The first encountered value will survive and all subsequent
		/// duplicates will be removed from the IList.
		/// </summary>
		public static void filterOutDuplicates(IList list)
		{
			filterOutDuplicates(list, null);
		}

		/// <summary>
		/// Given an IList, remove all objects that are duplicates
		/// The first encountered value will survive and all subsequent
		/// duplicates will be removed from the IList.
		/// </summary>
		public static void filterOutDuplicates(IList list, IComparer comparer) {
			if(list != null) {
				// Duplicates are the elements the comparer rates equal, or that the elements' own
				// ordering rates equal when no comparer is given. Null elements throw as
				// SortedList keys.
				SortedList set;
				if(comparer != null) {
					set = new SortedList(comparer, list.Count);
				} else {
					set = new SortedList(list.Count);
				}

				for (int i = 0; i < list.Count; i++) {
					object o = list[i];
					if (set.ContainsKey(o)) {
						// Stepping i back after RemoveAt rechecks the slot the next element
						// shifted into, so [a, b, a, c] ends as [a, b, c].
						list.RemoveAt(i--);
					} else {
						set.Add(o, null);
					}
									
				}
			}
		}
	}
}
