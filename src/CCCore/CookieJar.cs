using System;
using System.Collections;
using System.Text;
using System.Threading;

using Log;
using Data;
using Util;

namespace CCCore
{
    /// <summary> 
	/// A generic component of the Cookie Crusher softAare package.
	/// 
	/// The cookie crusher's a multithreaded process, and every thread deserves a job
	/// to do.  Each major action/task in the process has been broken up into a specific
	/// SessionComponent.
	///
	/// </summary>
	public class SessionComponent : FileLoggable
	{
		/// <summary> Constructs a new SessionComponent
		/// </summary>
		public SessionComponent()
		{
		}

		/// <summary>
		/// Returns the filename to the log file that all SessionComponents in Cookie Crusher
		/// broadcast to.
		/// </summary>
		public string getLogFilename()
		{
			// Each component type writes to its own file named after the runtime class, e.g.
			// CookieJar.txt.
			string logFile = this.GetType().Name + ".txt";
			return logFile;
		}
        public void log(string text)
        {
        }
        public void logSection(string title, string text)
        {
        }
        public void dateAndLog(string text)
        { 
        }
	}

	/// <summary>
	/// This class is the backbone of the Cookie Crusher.  CookieJar stores all
	/// cookies accepted or rejected by its corresponding CookieCruser (CookieServer),
	/// as stored as an array sorted by the CookieAction, then by its CookieType.
	///
	/// </summary>
	public class CookieJar : SessionComponent
	{
		/// <summary>
		/// Array of ArrayLists where the results are stored
		/// </summary>
		protected ArrayList[][] jar = null;

		/// <summary>
		/// <code>ArrayList</code> of listeners to the Jar's cookie events
		/// </summary>
		private ArrayList listeners = null;


		/// <summary>
		/// Mutex for accessing the jar
		/// </summary>
		private Mutex jar_mutex = null;

		/// <summary>
		/// Mutex for accessing the listeners
		/// </summary>
		private Mutex listener_mutex = null;

		/// <summary>
		/// JarAccess type used for accessing the jar with 1 method for all
		/// atomic transactions, which are synchronized too.
		/// </summary>
		private const int ALL_VALUES = - 1;
        private enum JAR_ACTION
        {
            /// <summary>
            /// The values carry no meaning beyond selecting a branch in accessJar.
            /// </summary>
            INSERT = 1,
            GET_COOKIES = 2,
            GET_COUNT = 3,
            EMPTY = 4,
        };


		/// <summary>
		/// Name of the cookie jar.
		/// </summary>
		public string Name;

		/// <summary> Constructs an apparently empty cookie jar (but really it;s just initialized big)
		/// </summary>
		public CookieJar()
		{
			Name = string.Empty;
			// Outer index is the CookieAction value; each row is filled by emptyJar with one list
			// per CookieType.
			jar = new ArrayList[Constants.ACTION_SIZE][];
			listeners = new ArrayList();
			jar_mutex = new Mutex(false);
			listener_mutex = new Mutex(false);
			// EMPTY builds every cell, so the jar is fully populated before any insert or count.
			accessJar(JAR_ACTION.EMPTY);
		}

		/// <summary> Insert the given TLSCookie with the given CookieAction to the cookie jar.  It will be
		/// categorized depending upon the CookieAction and the CookieType of the cookie.
		/// 
		/// </summary>
		/// <param name="cookie">        The TLSCookie to store in this jar
		/// </param>
		/// <param name="action">        The permission category of the given Cookie
		/// </param>
		public void insertCookie(TLSCookie cookie, CookieAction action)
		{
			// The jar mutex is released before listeners run, so a listener may read the jar
			// without deadlock, but another thread may insert in between.
			accessJar(JAR_ACTION.INSERT, action.GetHashCode(), ALL_VALUES, cookie);
			// Listeners are called while the listener mutex is held, so a listener must not call
			// addListener or removeListener from another thread and wait for it.
			listener_mutex.WaitOne();
			for (int i = 0; i < listeners.Count; i++)
			{
				try
				{
					((ICookieJarListener) listeners[i]).cookieJar_Insert(this, cookie, action);
				}
				catch (System.Exception e)
				{
					// A failing listener is reported and skipped so the rest still receive the
					// event.
					System.Console.WriteLine(ExceptionUtil.toString(e));
				}
			}
			listener_mutex.ReleaseMutex();
		}

		/// <summary> Returns all cookies that are stored in this cookie jar
		/// 
		/// </summary>
		public ArrayList getCookies()
		{
			ArrayList rv;
			rv = (ArrayList) accessJar(JAR_ACTION.GET_COOKIES);
			return rv;
		}

		/// <summary> Grabs all TLSCookies stored in this cookie jar that have the specific CookieAction
		/// 
		/// </summary>
		/// <param name="action">   The CookieAction of the TLSCookies to retrieve.
		/// </param>
		/// <seealso cref="data.CookieAction">
		/// </seealso>
		public ArrayList getCookies(CookieAction action)
		{
			ArrayList rv;
			rv = (ArrayList) accessJar(JAR_ACTION.GET_COOKIES, action.GetHashCode(), ALL_VALUES);
			return rv;
		}

		/// <summary> Grabs all TLSCookies stored in this cookie jar that are of the given CookieType
		/// 
		/// </summary>
		/// <param name="type">     The CookieType of the TLSCookies to retrieve.
		/// </param>
		/// <seealso cref="data.CookieType">
		/// </seealso>
		public ArrayList getCookies(CookieType type)
		{
			ArrayList rv;
			rv = (ArrayList) accessJar(JAR_ACTION.GET_COOKIES, ALL_VALUES, type.GetHashCode());
			return rv;
		}

		/// <summary> Grabs all TLSCookies stored in this cookie jar that have the specific CookieAction.
		/// 
		/// </summary>
		/// <param name="action">   The CookieAction of the TLSCookies to retrieve.
		/// </param>
		/// <param name="type">   TLSCookies of the specified action and the specified type
		/// </param>
		public ArrayList getCookies(CookieAction action, CookieType type)
		{
			ArrayList rv;
			rv = (ArrayList) accessJar(JAR_ACTION.GET_COOKIES, action.GetHashCode(), type.GetHashCode());
			return rv;
		}

		/// <summary> Gets the number of cookies stored in this jar
		/// 
		/// </summary>
		/// <returns> The number of cookies in this jar
		/// </returns>
		public int getCookieCount()
		{
			int val = ((System.Int32) accessJar(JAR_ACTION.GET_COUNT, ALL_VALUES, ALL_VALUES));
			return val;
		}

		/// <summary> Grabs the number of TLSCookies stored in this cookie jar that have the specific CookieAction
		/// 
		/// </summary>
		/// <param name="action">   The CookieAction of the TLSCookies to count.
		/// </param>
		/// <returns> The counted number of cookies that is associated with the specified
		/// CookieAction;  0 if there are none.
		/// </returns>
		/// <seealso cref="data.CookieAction">
		/// </seealso>
		public int getCookieCount(CookieAction action)
		{
			int val = ((System.Int32) accessJar(JAR_ACTION.GET_COUNT, action.GetHashCode(), ALL_VALUES));
			return val;
		}

		/// <summary> Grabs the number of TLSCookies stored in this cookie jar that have the given
		/// CookieType
		/// 
		/// </summary>
		/// <param name="type">     The CookieType of the TLSCookies to count.
		/// </param>
		/// <returns> The counted number of cookies that is associated with the specified
		/// CookieType;  0 if there are none.
		/// </returns>
		/// <seealso cref="data.CookieType">
		/// </seealso>
		public int getCookieCount(CookieType type)
		{
			int val = ((System.Int32) accessJar(JAR_ACTION.GET_COUNT, ALL_VALUES, type.GetHashCode()));
			return val;
		}

		/// <summary> Counts the number of TLSCookies stored in this cookie jar that have the specific
		/// CookieAction and the specific CookieType
		/// 
		/// </summary>
		/// <param name="action">   The CookieAction of the TLSCookies to retrieve.
		/// </param>
		/// <param name="type">     The CookieType of the TLSCookies to retrieve.
		/// </param>
		/// <returns> The counted number of cookies of the specified action and the specified
		/// type;  0 if there are none.
		/// </returns>
		public int getCookieCount(CookieAction action, CookieType type)
		{
			int val = ((System.Int32) accessJar(JAR_ACTION.GET_COUNT, action.GetHashCode(), type.GetHashCode()));
			return val;
		}

		/// <summary> Completely resets the information stored in this cookie jar
		/// 
		/// </summary>
		public void empty()
		{
			// Listeners see the jar before it is cleared, so they can read its final contents.
			listener_mutex.WaitOne();
			for (int i = 0; i < listeners.Count; i++)
			{
				try
				{
					((ICookieJarListener) listeners[i]).cookieJar_PriorToEmpty(this);
				}
				catch (System.Exception e)
				{
					System.Console.WriteLine(ExceptionUtil.toString(e));
				}
			}
			listener_mutex.ReleaseMutex();

			// Reset happens after notification under the jar mutex, so a concurrent insert may
			// land between the two and be dropped.
			accessJar(JAR_ACTION.EMPTY);
		}

		/// <summary> Adds a listener to this jar's events
		/// 
		/// </summary>
		public void addListener(ICookieJarListener listener)
		{
			listener_mutex.WaitOne();
			// Null and duplicate listeners are ignored, so each listener is told of an event once.
			if ((listener != null) && (!listeners.Contains(listener)))
				listeners.Add(listener);
			listener_mutex.ReleaseMutex();
		}

		/// <summary> Removes a listener to this jar's events
		/// 
		/// </summary>
		public void removeListener(ICookieJarListener listener)
		{
			listener_mutex.WaitOne();
			if (listener != null)
				listeners.Remove(listener);
			listener_mutex.ReleaseMutex();
		}

		/// <summary> Returns an easy-reading tabular String containing how many cookies are stored in
		/// this cookie jar.
		/// 
		/// </summary>
		/// <returns> Printable table with elements corresponding to number of cookies with given
		/// permission of Action and Type
		/// </returns>
		public override string ToString()
		{
			StringBuilder buff = new StringBuilder();
			int pad = 3;
			int maxTypeLen = 0;
			int maxActionLen = 0;
			System.Type ctype = null, catype = null;
			// Row labels; the blank first entry is the header corner and the last is the totals
			// row.
			System.String[] type_step = {new System.String(' ', 1), CookieType.AD.ToString(), CookieType.ECOMMERCE.ToString(), CookieType.SITETRACKING.ToString(), CookieType.UNKNOWN.ToString(), "total"}
			;
			// Column labels; the last column holds the row total.
			System.String[] action_step = {new System.String(' ', 1), CookieAction.ACCEPT.ToString(), CookieAction.REJECT.ToString(), CookieAction.UNKNOWN.ToString(), "total"}
			;
			System.String[][] cell = new System.String[type_step.Length][];
			
			//Find how long the longest cell is in each dimension
			maxTypeLen = StringUtil.getMaxLength(type_step) + pad;
			maxActionLen = StringUtil.getMaxLength(action_step) + pad;
			// Type names include the namespace; renaming Data.CookieType or Data.CookieAction
			// makes these null and the enum conversions below throw.
			ctype = System.Type.GetType("Data.CookieType");
			catype = System.Type.GetType("Data.CookieAction");

			//Print out action row
			cell[0] = new System.String[action_step.Length];
			cell[0][0] = new System.String(' ', maxTypeLen);
			for (int i = 1; i < action_step.Length; i++)
				cell[0][i] = action_step[i] + new System.String(' ', maxActionLen - action_step[i].Length);

			//Iterate through rows
			for (int i = 1; i < type_step.Length; i++)
			{
				//Print type of row
				int row_total = 0;
				System.String[] current_row = new System.String[action_step.Length];
				current_row[0] = type_step[i] + new System.String(' ', maxTypeLen - type_step[i].Length);
				// Stops before the totals column, which is filled from row_total after the loop.
				for (int j = 1; (j < action_step.Length - 1); j++)
				{
					// Column j maps to the CookieAction whose value is j modulo ACTION_SIZE, so
					// the column order depends on the enum values, not the labels.
					CookieAction action = (CookieAction) System.Enum.ToObject(catype, j % Constants.ACTION_SIZE);
					// The totals row counts per action across all types; other rows map row i to
					// the CookieType with value i modulo TYPE_SIZE.
					int num_in_jar = (i == type_step.Length - 1)?getCookieCount(action):getCookieCount(action, (CookieType) System.Enum.ToObject(ctype, i % Constants.TYPE_SIZE));
					System.String num_in_jar_str = System.Convert.ToString(num_in_jar);
					// Pads counts to column width; a count longer than the width would make the
					// pad length negative and throw.
					num_in_jar_str += new System.String(' ', maxActionLen - num_in_jar_str.Length);

					row_total += num_in_jar;
					current_row[j] = num_in_jar_str;
				}
				current_row[action_step.Length - 1] = System.Convert.ToString(row_total);
				cell[i] = current_row;
			}

			for (int i = 0; i < type_step.Length; i++)
			{
				for (int j = 0; j < action_step.Length; j++)
					buff.Append(cell[i][j]);
				buff.Append('\n');
			}

			return buff.ToString();
		}

		/// <summary>
		///Mutually exclusive access to my jar - all methods call this to access jar;
		///Also used for structure modifier functions like insert() and empty(); they are
		///atomic which is why they undergo the same access as the others.
		/// </summary>
		private System.Object accessJar(JAR_ACTION accessType)
		{
			return accessJar(accessType, ALL_VALUES, ALL_VALUES, null);
		}
		private System.Object accessJar(JAR_ACTION accessType, int action, int type )
		{
			return accessJar(accessType, action, type, null);
		}
		private System.Object accessJar(JAR_ACTION accessType, int action, int type, object input)
		{
			System.Object output = null;
			// Every read and write of jar goes through this one mutex, so the array is never seen
			// half-reset.
			jar_mutex.WaitOne();
			try
			{
				switch (accessType)
				{
					case JAR_ACTION.INSERT:
						addToJar((TLSCookie) input, action);
						break;
					case JAR_ACTION.GET_COOKIES:
						output = getCookiesFromJar(action, type);
						break;
					case JAR_ACTION.GET_COUNT:
						// This resolves to the private int overload, not the public enum one, so it
						// does not try to reenter the mutex.
						output = getCookieCount(action, type);
						break;
					case JAR_ACTION.EMPTY:
						emptyJar();
						break;
				}
			}
			finally
			{
				// Released even when a branch throws, so no other thread is left waiting on the jar.
				jar_mutex.ReleaseMutex();
			}
			return output;
		}

		/// <param name="cookie">
		/// </param>
		/// <param name="action">
		/// </param>
		private void addToJar(TLSCookie cookie, int action)
		{
			if (cookie != null)
			{
				// The action value indexes the outer array directly, so it must lie below
				// ACTION_SIZE.
				ArrayList[] x_jar = jar[action];
				ArrayList y_jar = null;
				// Cookies already classified keep their type; others are classified now, and the
				// type's value picks the inner list.
				CookieType type = (cookie is ClassifiedCookie)?((ClassifiedCookie) cookie).getClassification().getType():TLSCookie.classify(cookie).getType();
				y_jar = x_jar[type.GetHashCode()];
				y_jar.Add(cookie);
			}
		}

		/// <param name="action">
		/// </param>
		/// <param name="type">
		/// </param>
		private ArrayList getCookiesFromJar(int action, int type)
		{
			ArrayList rv = new System.Collections.ArrayList();
			// ALL_VALUES spans the full range; any other value selects that single index, as a
			// half-open range [start, stop).
			int actionStart = (action == ALL_VALUES)?0:action;
			int actionStop = (action == ALL_VALUES)?Constants.ACTION_SIZE:action + 1;
			int typeStart = (type == ALL_VALUES)?0:type;
			int typeStop = (type == ALL_VALUES)?Constants.TYPE_SIZE:type + 1;
			for (int i = actionStart; i < actionStop; i++)
			{
				ArrayList[] y_jar = jar[i];
				for (int j = typeStart; j < typeStop; j++)
				{
					ArrayList z_jar = y_jar[j];
					// Returns a new list, so callers may change it without touching the jar, but
					// the cookies themselves are shared.
					rv.AddRange(z_jar);
				}
			}
			return rv;
		}

		/// <param name="action">
		/// </param>
		/// <param name="type">
		/// </param>
		private int getCookieCount(int action, int type)
		{
            int sum = 0;
			// Same range rules as getCookiesFromJar, summing list sizes instead of copying them.
			int actionStart = (action == ALL_VALUES)?0:action;
			int actionStop = (action == ALL_VALUES)?Constants.ACTION_SIZE:action + 1;
			int typeStart = (type == ALL_VALUES)?0:type;
			int typeStop = (type == ALL_VALUES)?Constants.TYPE_SIZE:type + 1;
			for (int i = actionStart; i < actionStop; i++)
			{
				ArrayList[] y_jar = jar[i];
				for (int j = typeStart; j < typeStop; j++)
				{
					ArrayList z_jar = y_jar[j];
					sum += z_jar.Count;
				}
			}
			return sum;
		}

		/// <summary>
		/// Resets every cell of the jar to an empty list
		/// </summary>
		private void emptyJar()
		{
			for (int i = 0; i < jar.Length; i++)
			{
				// Replaces each row with fresh lists instead of clearing them, so lists handed out
				// before stay unchanged.
				jar[i] = new ArrayList[Constants.TYPE_SIZE];
				for (int j = 0; j < jar[i].Length; j++)
					jar[i][j] = new ArrayList();
			}
		}
	}
}
