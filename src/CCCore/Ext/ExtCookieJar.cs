#define DEBUG
using System;
using System.Collections;
using System.Threading;
using Data;
using Util;

namespace CCCore.Ext 
{
	/// <summary>
	/// The Cookie Jar for ExternalCookies
	/// </summary>
	public class ExtCookieJar : SessionComponent 
	{
		/// <summary>
		/// A constant referring to a general non-restricted request for cookies (no filtering by type or reason)
		/// </summary>
		private const int ALL_VALUES = -1;
	
		/// <summary>
		/// Every operation funnels through accessJar with one of these, so all jar reads and writes
		/// run under jar_mutex.
		/// </summary>
		private enum JAR_ACTION
		{
			INSERT = 1,
			GET_COOKIES = 2,
			GET_COUNT = 3,
			EMPTY = 4
		};


		/// <summary>
		/// The Jar:  a two-dimensional set of arrays, blocked by action type
		/// then by cookie type.
		/// </summary>
		protected ArrayList[][] jar; 


		/// <summary>
		/// Exclusive locks guarding the object for concurrent access/modification
		/// </summary>

		private ArrayList listeners;
		private Mutex jar_mutex, listener_mutex;		

		//
		// the name of the Browser window
		//
		public string Name;

        /// <summary>
        /// Creates a new, empty ExtCookieJar
        /// </summary>
		public ExtCookieJar()
		{
			Name = string.Empty;
			// The outer size uses EXT_ACTION_SIZE, but the get and count loops stop at
			// ACTION_SIZE. The two constants must agree to cover all rows.
			jar = new ArrayList[Constants.EXT_ACTION_SIZE][];
			
			this.listeners = new ArrayList();
			jar_mutex = new Mutex(false);
			listener_mutex = new Mutex(false);

			// This builds every cell as an empty list, so later inserts and reads never see a null
			// slot.
			accessJar(JAR_ACTION.EMPTY);
		}


		/// <summary>
		/// Inserts a cookie in the jar.  Note this method is synchronized.
		/// </summary>
		public void insertCookie(TLSCookie cookie, ExtCookieAction action) 
		{		
			// The enum's hash code is used as its numeric value to index the jar's action row, so
			// the value must be in range.
			accessJar(JAR_ACTION.INSERT, action.GetHashCode(), ALL_VALUES, cookie);

			// fire off listner events
			listener_mutex.WaitOne();
			for(int i = 0; i < listeners.Count; i++) 
			{
				try 
				{
					((IExtCookieJarListener)listeners[i]).extCookieJar_Insert(this, cookie, action);
				} 
				catch(Exception e) 
				{					
					// A listener's failure is only logged. The remaining listeners still run and
					// the insert stands.
					Console.WriteLine(ExceptionUtil.toString(e));			
				}
			}
			listener_mutex.ReleaseMutex();
		}


		//---------------
		// ACCESSORS


		/// <summary>
		/// Return a non-modifiable list of TLSCookies in the cookie jar
		/// </summary>
		public ArrayList getCookies() 
		{
			// The list returned is newly built, so changing it does not change the jar. It still
			// shares the cookie objects.
			return (ArrayList)accessJar(JAR_ACTION.GET_COOKIES, ALL_VALUES, ALL_VALUES);
		}
		public ArrayList getCookies(ExtCookieAction action) 
		{
			return (ArrayList)accessJar(JAR_ACTION.GET_COOKIES, action.GetHashCode(), ALL_VALUES);
		}
		public ArrayList getCookies(CookieType type) 
		{
			return (ArrayList)accessJar(JAR_ACTION.GET_COOKIES, ALL_VALUES, type.GetHashCode());
		}
		public ArrayList getCookies(ExtCookieAction action, CookieType type) 
		{
			return (ArrayList)accessJar(JAR_ACTION.GET_COOKIES, action.GetHashCode(), type.GetHashCode());
		}
		

		/// <summary>
		/// Get the total number of TLSCookies
		/// </summary>
		public int getCookieCount() 
		{
			return (int)accessJar(JAR_ACTION.GET_COUNT, ALL_VALUES, ALL_VALUES);
		}
		public int getCookieCount(ExtCookieAction action) 
		{
			return (int)accessJar(JAR_ACTION.GET_COUNT, action.GetHashCode(), ALL_VALUES);
		}
		public int getCookieCount(CookieType type) 
		{
			return (int)accessJar(JAR_ACTION.GET_COUNT, ALL_VALUES, type.GetHashCode());
		}
		public int getCookieCount(ExtCookieAction action, CookieType type) 
		{
			return (int)accessJar(JAR_ACTION.GET_COUNT, action.GetHashCode(), type.GetHashCode());
		}
		

		/// <summary>
		/// Empties out the contents of the jar.  Note this method is synchronized.
		/// </summary>
		public void empty() 
		{
			//
			// tell listeners
			listener_mutex.WaitOne();
			for(int i = 0; i < listeners.Count; i++) 
			{
				try 
				{
					((IExtCookieJarListener)listeners[i]).extCookieJar_PriorToEmpty(this);
				} 
				catch(Exception e) 
				{					
					Console.WriteLine(ExceptionUtil.toString(e));			
				}
			}
			listener_mutex.ReleaseMutex();

			accessJar(JAR_ACTION.EMPTY);
		}


		/// <summary>
		/// Adds the given listener, if it's not already present
		/// </summary>
		public void addListener(IExtCookieJarListener listener) 
		{
			listener_mutex.WaitOne();
			// Duplicate and null listeners are ignored, so each listener is notified at most once
			// per event.
			if((listener != null) && (!listeners.Contains(listener)))
				listeners.Add(listener);
			listener_mutex.ReleaseMutex();
		}


		/// <summary>
		/// Removes the given listener (if it exists)
		/// </summary>
		public void removeListener(IExtCookieJarListener listener) 
		{
			listener_mutex.WaitOne();
			if(listener != null)
				listeners.Remove(listener);
			listener_mutex.ReleaseMutex();
		}


		//
		// overloaded from Object:
		public override string ToString() 
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			// create a matrix of the maximum widths of the columns
			int whiteSpaceWidth = 3;
			int headLen = 0, itemLen = 0;
	
			string[] types = {
								 (new string(' ', 1)),
								 CookieType.AD.ToString(),
								 CookieType.ECOMMERCE.ToString(),
								 CookieType.SITETRACKING.ToString(),
								 CookieType.UNKNOWN.ToString(),
								 "total"
							 };

			string[] states = {
								  (new string(' ', 1)),
								  ExtCookieAction.ACCEPT.ToString(),
								  ExtCookieAction.SESSION_ONLY.ToString(),
								  ExtCookieAction.REJECT.ToString(),
								  ExtCookieAction.UNKNOWN.ToString(),
								  "total"
							  };

			string[][] lines = new string[types.Length][];
			// Column widths are the longest label plus 3 spaces, used to pad every cell to align.
			headLen = StringUtil.getMaxLength(types) + whiteSpaceWidth;
			itemLen = StringUtil.getMaxLength(states) + whiteSpaceWidth;
			
			//
			// clever way of getting these
			Type type = Type.GetType("Data.CookieType"),
				action = Type.GetType("Data.ExtCookieAction");
	
			
			//
			// filling in the grid, row by row:
			lines[0] = new string[states.Length];
			lines[0][0] = new string(' ', headLen);
			for(int j = 1; j < states.Length; j++) 
			{
				lines[0][j] = states[j] + new string(' ', itemLen - states[j].Length);
			}

			//
			// now for the rest of the rows
			for(int i = 1; i < types.Length; i++) 
			{
				int total = 0;
				string[] line = new string[states.Length];
				line[0] = types[i] + new string(' ', headLen - types[i].Length);

				//
				// go by the action type
				for(int j = 1; j < states.Length - 1; j++) 
				{
					// The modulo wraps the column index to the enum range, so each column maps to
					// an action value.
					ExtCookieAction cact = (ExtCookieAction)Enum.ToObject(action, j % Constants.EXT_ACTION_SIZE);			
					// The last row (index types.Length - 1) takes the count per action across all
					// types. Other rows count a single type.
					int cCount = (i == types.Length - 1 ? this.getCookieCount(cact) : getCookieCount(cact, (CookieType)Enum.ToObject(type, i % Constants.TYPE_SIZE)));
					
					string cCountString = Convert.ToString(cCount);
					cCountString += new string(' ', itemLen - cCountString.Length);

					//
					// next cell
					total += cCount;
					line[j] = cCountString;
				}
						
				//
				// get the total for this row
				line[states.Length - 1] = Convert.ToString(total);

				//
				// add the line to the grid
				lines[i] = line;				
			}


			// print out
			for(int i = 0; i < types.Length; i++) 
			{
				for(int j = 0; j < states.Length; j++) 
				{
					sb.Append(lines[i][j]);
				}
				sb.Append('\n');
			}

	
			return sb.ToString();
		}


        //-------------------
        // PRIVATE METHODS:
        //
        
		//
		// private methods to modify the jar
		private object accessJar(JAR_ACTION accessType) 
		{
			return accessJar(accessType, ALL_VALUES, ALL_VALUES);
		}	
		private object accessJar(JAR_ACTION accessType, int action, int type) 
		{
			return accessJar(accessType, action, type, null);
		}	


		/// <summary>
		/// sychronized notation
		/// </summary>
		/// <param name="accessType"></param>
		private object accessJar(JAR_ACTION accessType, int action, int type, object input) 
		{
			object retValue = null;
			// Released in finally, so an exception inside the switch never leaves the mutex held.
			jar_mutex.WaitOne();
			try
			{
				switch(accessType) 
				{
					case JAR_ACTION.INSERT:
						// Throws InvalidCastException if input is not a TLSCookie. A null input is
						// skipped in addToJar.
						addToJar((TLSCookie)input, action);
						break;

					case JAR_ACTION.GET_COOKIES:
						retValue = getCookiesFromJar(action, type);
						break;

					case JAR_ACTION.GET_COUNT:
						retValue = getCookieCount(action, type);
						break;

					case JAR_ACTION.EMPTY:
						emptyJar();
						break;
				}
			}
			finally
			{
				jar_mutex.ReleaseMutex();
			}

			return retValue;

		}


		/// <summary>
		/// Add the cookie to the appropriate ArrayList
		/// </summary>
		private void addToJar(TLSCookie cookie, int action)
		{		
			if(cookie != null) 
			{
				ArrayList[] jarslice = jar[action];
				ArrayList al = null;
				
				// A ClassifiedCookie's existing classification is used. Other cookies are
				// classified on every insert.
				CookieType type = (cookie is ClassifiedCookie) ? ((ClassifiedCookie)cookie).getClassification().getType(): TLSCookie.classify(cookie).getType();
				al = jarslice[type.GetHashCode()];
								
				al.Add(cookie);
			}
		}


		/// <summary>
		/// Gets all cookies from the jar matching the action and type given
		/// For no restrictions, pass in ALL_VALUES
		/// </summary>
		private ArrayList getCookiesFromJar(int action, int type) 
		{
			ArrayList list = new ArrayList();			

			// A specific index selects the half-open range [n, n+1). ALL_VALUES (-1) expands to
			// the whole dimension.
			int 
				i_start = (action == ALL_VALUES ? 0 : action), 
				i_end = (action == ALL_VALUES ? Constants.ACTION_SIZE : action + 1),
				j_start = (type == ALL_VALUES ? 0 : type),
				j_end = (type == ALL_VALUES ? Constants.TYPE_SIZE : type + 1);
	
			//
			// loop through the appropriate cells
			for(int i = i_start; i < i_end; i++) 
			{
				ArrayList[] jarslice = jar[i];
				for(int j = j_start; j < j_end; j++) 
				{
					ArrayList cell = jarslice[j];
					list.AddRange(cell);
				}
			}
			
			return list;
		}


		/// <summary>
		/// Gets a count of the total number of cookies that match the action and type given
		/// </summary>
		private int getCookieCount(int action, int type) 
		{
			int count = 0;
			
			int 
				i_start = (action == ALL_VALUES ? 0 : action), 
				i_end = (action == ALL_VALUES ? Constants.ACTION_SIZE : action + 1),
				j_start = (type == ALL_VALUES ? 0 : type),
				j_end = (type == ALL_VALUES ? Constants.TYPE_SIZE : type + 1);
	
			//
			// loop through the appropriate cells
			for(int i = i_start; i < i_end; i++) 
			{
				ArrayList[] jarslice = jar[i];
				for(int j = j_start; j < j_end; j++) 
				{
					ArrayList cell = jarslice[j];
					count += cell.Count;
				}
			}		

			return count;
		}


		/// <summary>
		/// Empties out the Cookie jar, creating new array memory for it
		/// </summary>
		private void emptyJar() 
		{		
			// Replaces every list with a new one. Lists handed out earlier by getCookies are
			// copies and are unaffected.
			for(int i = 0; i < jar.Length; i++) 
			{
				jar[i] = new ArrayList[Constants.TYPE_SIZE];
				for(int j = 0; j < jar[i].Length; j++)
					jar[i][j] = new ArrayList();
			}
		}


	}
}
