using System;

using System.Text;

using System.Collections;



namespace Util 

{

	/// <summary>

	/// Class for dealing with Arrays

	/// </summary>

	public class ArrayUtil

	{

		/// <summary>
		/// A null array gives an empty string. The elements are joined with no separator.
		/// </summary>
		public static string toString(Array o)

		{

			return toString(o, null);

		}



		/// <summary>

		/// Converts an array into a string, with all objects separated by given seperator

		/// </summary>

		/// <param name="o">the array to convert</param>

		/// <param name="separator">the string to put between each pair of objects in the array.  If

		///		this value is null, then it is set to the empty string, so the objects are concatenated</param>

		/// <returns>a string representation of the array</returns>

		public static string toString(Array o, string separator)

		{

			StringBuilder result = new StringBuilder();

			

			if (o!=null)

			{

				string sep = (separator!=null)? separator : String.Empty;



				for (int i=0; i<o.Length; i++)

				{

					// The separator goes before every element except the first. For example,
					// {1,2,3} with "," gives "1,2,3".
					result.Append((i>0)? sep : String.Empty);

					result.Append(o.GetValue(i));

				}

			}

			

			return result.ToString();			

		}



		/// <summary>

		/// Converts an array into a string, with all objects separated by given seperator

		/// </summary>

		/// <param name="o">the array to convert</param>

		/// <param name="separator">the string to put between each pair of objects in the array.  If

		///		this value is null, then it is set to the empty string, so the objects are concatenated</param>

		/// <param name="start">the index to start at in the array</param>

		/// <returns>a string representation of the array</returns>

		public static string toString(Array o, string separator, int start)

		{

			StringBuilder result = new StringBuilder();

			

			// A negative start gives an empty string. A start at or past the end also gives an
			// empty string, because the loop never runs.
			if (o!=null && start >= 0)

			{

				string sep = (separator!=null)? separator : String.Empty;



				for (int i=start; i<o.Length; i++)

				{

					result.Append((i>start)? sep : String.Empty);

					result.Append(o.GetValue(i));

				}

			}

			

			return result.ToString();			

		}



		/// <summary>

		/// Converts an array into a string, with all objects separated by given seperator

		/// </summary>

		/// <param name="o">the array to convert</param>

		/// <param name="separator">the string to put between each pair of objects in the array.  If

		///		this value is null, then it is set to the empty string, so the objects are concatenated</param>

		/// <param name="start">the inclusive index to start at in the array</param>

		/// <param name="stop">the exclusive index to stop at in the array</param>

		/// <returns>a string representation of the array</returns>

		public static string toString(Array o, string separator, int start, int stop)

		{

			StringBuilder result = new StringBuilder();

			

			if (o!=null && start >= 0)

			{

				string sep = (separator!=null)? separator : String.Empty;



				// stop is exclusive and is not checked against o.Length, so the caller must keep
				// stop <= o.Length or GetValue throws. A stop at or below start gives an empty
				// string.
				for (int i=start; i<stop; i++)

				{

					result.Append((i>start)? sep : String.Empty);

					result.Append(o.GetValue(i));

				}

			}

			

			return result.ToString();			

		}



		/// <summary>

		/// Groups elements of the <code>values</code> array based on the

		/// elements of the corresponding elements in the <code>groups</code>

		/// array.  For example, one could past <code>new int[] {1,2,1}</code> as the

		/// <code>groups</code> list, and a <code>new String[] {"a","b","c"}</code>. 

		/// The resulting hashtable would contain a key of 1 with the <code>ArrayList</code> with the Strings

		/// "a" and "c", and a key of 2 with the <code>ArrayList</code> containing the string "b".

		/// </summary>

		/// <param name="groups">the array that identifies how to group the <code>values</code> array.  

		///    Therefore each element of the <code>values</code> array must have a corresponding element

		///    in the <code>groups</code> array</param>

		/// <param name="values">the array to group</param>

		/// <returns>a Hashtable where the key is an element in the <code>groups</code> array, and the value is

		///			 an array of objects as they appeared in the <code>values</code> array.  If either parameter

		///         is null, then an <code>ArgumentNullException</code> is thrown.  If the Add method of the Hashtable

		///         fails, an <code>ArgumentException</code> is thrown</returns>

		public static Hashtable group(Array groups, Array values)

		{

			if (groups == null || values == null)

			{

				string param = (groups == null) ? "groups" : "values";

				throw new System.ArgumentNullException(param);

			}

			

			Hashtable results = new Hashtable(groups.Length+1);

			

			// loop through the array adding items to the hash structure all the way

			for (int i=0; i<groups.Length; i++)

			{

				// get the key of the hashtable

				object key = groups.GetValue(i);

				

				// get the value (or null)

				object val = (i < values.Length) ? values.GetValue(i) : null;



				// add the value to the arraylist

				ArrayList list = (ArrayList) results[key];

				if (list == null)

				{

					list = new ArrayList();

					

					try

					{

						results.Add(key,list);

					}

					catch(ArgumentNullException a)

					{

						throw new ArgumentException("Couldn't add to the hashtable", "groups", a);

					}

				}

				// val is null when values is shorter than groups. Values past groups.Length are
				// never read.
				list.Add(val);

			}

			

			// now convert the ArrayLists into actual arrays

			Type element_type = values.GetType().GetElementType();

			// The keys are copied out first because assigning results[key] while enumerating
			// results.Keys would invalidate the enumerator.
			object[] keys = new object[results.Count];

			results.Keys.CopyTo(keys, 0);

			for (int i = 0; i < keys.Length; i++)

			{

				object key = keys[i];

				ArrayList list = (ArrayList) results[key];

				// Each group becomes an array of the values array's element type, in the order the
				// values appeared. For example, groups {1,2,1} with values {"a","b","c"} gives 1
				// -> {"a","c"} and 2 -> {"b"}.
				Array array = Array.CreateInstance(element_type, list.Count);

				list.CopyTo(array);

				results[key] = array;

			}

			

			return results;

		}

		

		// closestObjectGreater ------------------------------------------------

		/// <summary>

		/// Returns the closest object in a sorted array whose values are greater

		/// (or equal to if <code>equal</code> is true) the given given object's value.  The test is done

		/// using the IComparable objects of each element of the array with the <code>compare_to</code> parameter.

		/// If the array isn't sorted, use the <code>closestObjectGreater(Array,IComparable,bool,bool)</code>

		/// method instead.

		///

		/// <param name="a">the sorted array where each element must be of the same type as the <code>compare_to</code> parameter</param>

		/// <param name="compare_to">a object that implements the IComparable system that corresponds to an element

		///       in the array</param>

		/// <param name="equal">if true, the test is done on greater than or equal, if false the test is done on greater than</param>

		/// <returns>the index of the closest object, -1 if no object matches the criteria</returns>

		/// </summary>

		public static int closestObjectGreater(Array a, IComparable compare_to, bool equal, bool sorted) 

		{

			return closestObjectGreater(a, compare_to, null, equal, sorted);

		}



		// closestObjectGreater ------------------------------------------------

		/// <summary>

		/// Returns the closest object in the array whose values are greater

		/// (or equal to if <code>equal</code> is true) the given given object's value.   If the comparer

		/// is specified, it is used to test for the criteria.  If it's null, the <code>compare_to</code> parameter

		/// must be of type IComparable and the IComparable interface of the <code>compare_to</code> parameter

		/// is used to do the test.  If <code>sorted</code> is true, the first

		/// value in the array which is greater (or equal) is returned.  Otherwise, the whole array is searched

		/// for the closest value.

		///

		/// <param name="a">the sorted array where each element must be of the same type as the <code>compare_to</code> parameter</param>

		/// <param name="compare_to">the object to compare each element of the array against [must implement IComparable if the <code>comparer</code> is null]</param>

		/// <param name="comparer">the object that is used to test each item, or null if the <code>compare_to</code></param>

		///       object should be tested using its IComparable interface

		/// <param name="equal">if true, the test is done on greater than or equal, if false the test is done on greater than</param>

		/// <param name="sorted">whether the Array is sorted</param>

		/// <returns>the index of the closest object, -1 if no object matches the criteria</returns>

		/// </summary>

		public static int closestObjectGreater(Array a, object compare_to, IComparer comparer, bool equal, bool sorted)

		{

			if (a == null)

				throw new ArgumentNullException("a");



			if (compare_to == null)

				throw new ArgumentNullException("compare_to");

			

			if (comparer == null && !(compare_to is IComparable))

				throw new ArgumentException("parameter must be of type 'IComparable' when the comparer is null", "compare_to");



			// The compare runs as compare_to against the element, so a negative result means the
			// element is larger. Using <= 0 accepts equal elements, and <= -1 accepts only larger
			// ones.
			int max = -1;

			int equal_num = equal ? 0 : -1;

			// to_compare is only used when comparer is null.
			IComparable to_compare = (comparer == null) ? (IComparable) compare_to : null; 

			for (int i=0; i<a.Length; i++)		

			{

				if ((comparer == null && to_compare.CompareTo(a.GetValue(i))<=equal_num) ||

					 (comparer != null && comparer.Compare(compare_to,a.GetValue(i))<=equal_num))

				{

					// if the array is sorted, then we just want the first value bigger than us

					if (sorted)

					{

						// When sorted, the first match is the answer. Setting i to a.Length ends
						// the loop.
						max = i;

						i = a.Length;

					}

					else if (max == -1)

					{

						max = i;

					}

					else

					{

						// When unsorted, the smallest matching element is kept, and ties keep the
						// earlier index. For example, with {5,2,9,3}, compare_to 3 and equal
						// false, indexes 0 and 2 match, and 0 is returned.
						max = ((comparer == null && ((IComparable) a.GetValue(i)).CompareTo(a.GetValue(max))<0) ||

							   (comparer != null && comparer.Compare(a.GetValue(i),a.GetValue(max))<0))

							  ? i : max;

					}

				}

			}

			return max;

		}



		// closestObjectLower -------------------------------------------------

		/// <summary>

		/// Returns the closest object in a sorted array whose value is less

		/// than (or equal to if <code>equal</code> is true) the given object's value.  The test is done

		/// using the IComparable objects of each element of the array with the <code>compare_to</code> parameter as

		/// described by the IComparable interfaces's <code>CompareTo</code> method.

		/// If the array isn't sorted, use the <code>closestObjectLower(Array,IComparable,bool,bool)</code>

		/// method instead.

		///

		/// <param name="a">the array where each element must be of the same type as the <code>compare_to</code> parameter</param>

		/// <param name="compare_to">a object that implements the IComparable system that corresponds to an element

		///       in the array</param>

		/// <param name="equal">if true, the test is done on less than or equal, if false the test is done on less than</param>

		/// <returns>the index of the closest object, -1 if no object matches the criteria</returns>

		/// </summary>

		public static int closestObjectLower(Array a, IComparable compare_to, bool equal, bool sorted)

		{

			return closestObjectLower(a, compare_to, null, equal, sorted);

		}

			

		// closestObjectLower -----------------------------------------------------

		/// <summary>

		/// Returns the closest object in a <b>sorted</b> array whose value is less

		/// than (or equal to if <code>equal</code> is true) the given object's value.  The test is done

		/// using the IComparer object.

		///

		/// <param name="a">the sorted array where each element must be of the same

		///    type as the <code>compare_to</code> parameter</param>

		/// <param name="compare_to">the object to compare each element of the array

		///    against [must implement IComparable if the <code>comparer</code> is null]</param>

		/// <param name="comparer">the object that is used to test each item, or

		///    null if the <code>compare_to</code></param>

		///       object should be tested using its IComparable interface

		/// <param name="equal">if true, the test is done on less than or equal, if

		///    false the test is done on less than</param>

		/// <param name="sorted">whether the Array is sorted</param>

		/// <returns>the index of the closest object, -1 if no object matches

		///    the criteria </returns>

		/// </summary>

		public static int closestObjectLower(Array a, object compare_to, IComparer comparer, bool equal, bool sorted)

		{      		

			if (a == null)

				throw new ArgumentNullException("a");



			if (compare_to == null)

				throw new ArgumentNullException("compare_to");

			

			if (comparer == null && !(compare_to is IComparable))

				throw new ArgumentException(

					"parameter must be of type 'IComparable' when the comparer is null"

					, "compare_to");

			

			// A positive result means the element is smaller than compare_to. Using >= 0 accepts
			// equal elements, and >= 1 accepts only smaller ones.
			int min = -1;

			int equal_num = equal ? 0 : 1;

			IComparable to_compare = (comparer == null) ?

				(IComparable) compare_to : null; 

			for (int i=0; i<a.Length; i++)		

			{

				if ((comparer == null &&

					to_compare.CompareTo(a.GetValue(i))>=equal_num) ||

					(comparer != null &&

					comparer.Compare(compare_to,a.GetValue(i))>=equal_num))

				{

					// if the array is sorted, then we just want the last value

					// smaller than us

					if (sorted)

					{

						// When sorted, the matching elements come first, so each later match is
						// closer and takes the place of the one before.
						min = i;

					}

					else if (min == -1)

					{

						min = i;

					}

					else

					{

						// When unsorted, the largest matching element is kept, and ties keep the
						// earlier index. For example, with {5,2,9,3} and compare_to 4, indexes 1
						// and 3 match, and 3 is returned.
						min = ((comparer == null)

							&& (((IComparable) a.GetValue(i))

								.CompareTo(a.GetValue(min)) > 0)

							||

							((comparer != null) && (comparer.Compare(a.GetValue(i)

								,a.GetValue(min))>0))) ? i : min;

					}

				}

			}

			return min;

		}


	}

}
